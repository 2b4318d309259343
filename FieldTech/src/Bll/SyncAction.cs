namespace FieldTech.Bll
{
    /// <summary>
    /// How CfServicesHub.SendSyncLog sends a queued request; stored by name in the sync log.
    /// </summary>
    public enum SyncAction
    {
        GET,
        POST,
        GALLERY_PAGE_IMAGE_UPLOAD,
        GALLERY_PAGE_IMAGE_DOWNLOAD,
        SIGNATURE_UPLOAD,
        SURVEYIMAGE_UPLOAD,
        SURVEYIMAGE_DOWNLOAD,
        SURVEY_UPLOAD
    }
}
