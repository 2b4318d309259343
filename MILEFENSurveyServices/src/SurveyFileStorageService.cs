/*
 * Saves and loads survey files under a root folder. Files are split into "completed" and "pending"
 * subfolders, then into a subfolder named after the leading characters of the work order number. A
 * file name adds a revision suffix when the revision is above zero. Saving moves to the next
 * revision whenever a file already exists. Serialization is delegated to the survey service, and
 * reading is delegated to the file provider.
 */
using System;
using System.IO;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace MILEFEN.Survey.Services
{
	public class SurveyFileStorageService : ISurveyStorageService
	{
		private readonly string RootFolder;
		private readonly ISurveyService surveyService;
		private readonly IFileProvider fileProvider;
		private readonly IResourceRepository resourceRepository;
		private readonly ISurveyResourceManager surveyResourceManager;
		private readonly static int WorkOrderPrefixCount = 4;
		private readonly string CompletedPath = "completed";
		private readonly string PendingPath = "pending";

		public SurveyFileStorageService(
			ILogger logger,
			string rootFolder,
			ISurveyService surveyService,
			IFileProvider fileProvider,
			IResourceRepository resourceRepository,
			ISurveyResourceManager surveyResourceManager): this(rootFolder, surveyService, fileProvider, resourceRepository, surveyResourceManager)
		{
			this.logger = logger.NullGuard();
		}

		/// <summary>
		/// The logger stays NullLogger.Instance under the constructor without a logger, while the
		/// other constructor replaces it after chaining.
		/// </summary>
		readonly ILogger logger = NullLogger.Instance;

		public SurveyFileStorageService(
			string rootFolder,
			ISurveyService surveyService,
			IFileProvider fileProvider,
			IResourceRepository resourceRepository,
			ISurveyResourceManager surveyResourceManager)
		{
			RootFolder = rootFolder.NullOrEmptyGuard();
			this.surveyService = surveyService.NullGuard();
			this.fileProvider = fileProvider.NullGuard();
			this.resourceRepository = resourceRepository.NullGuard();
			this.surveyResourceManager = surveyResourceManager.NullGuard();
		}

		public void RemoveSurvey(string workOrderNumber, bool IsCompleted) => throw new NotSupportedException();

		public Common.Models.Survey GetSurvey(string workOrderNumber, bool IsCompleted, int revision = 0)
		{
			// The revision selects the file name, so revision 0 reads the base file and revision 2
			// reads the "-2" file.
			string directoryPath = Path.Combine(BuildDirectory(workOrderNumber, IsCompleted), SurveyFileNameFromWorkOrder(workOrderNumber, revision));
			if (!File.Exists(directoryPath))
				return null;

			// ReadFile joins this full path onto the provider's StoragePath, and Path.Combine
			// returns the second part alone when that part is rooted.
			return surveyService.DeserializeFromStream(fileProvider.ReadFile(directoryPath));
		}

		public string SaveSurvey(string workOrderNumber, Common.Models.Survey survey, bool IsCompleted, ref int revision)
		{
			survey.NullGuard();

			var surveyPath = Path.Combine(BuildDirectory(workOrderNumber, IsCompleted), SurveyFileNameFromWorkOrder(workOrderNumber, revision));
			if (File.Exists(surveyPath))
			{
				// For example, with revision 0 and the base file present, revision becomes 1 and
				// the "-1" name is tried next. Because revision is passed by ref, the caller's
				// variable ends up holding the revision actually written.
				revision += 1;
				return SaveSurvey(workOrderNumber, survey, IsCompleted, ref revision);
			}

			surveyService.SaveToFile(survey, surveyPath);
			return surveyPath;
		}

		private string SurveyFileNameFromWorkOrder(string workOrderNumber, int revision)
		{
			if (revision > 0)
				return $"{CommonStatic.SurveyFileNamePrefix}{workOrderNumber}-{revision}{CommonStatic.SurveyFileNamePostfix}";
			else
				return CommonStatic.SurveyFileNamePrefix + workOrderNumber + CommonStatic.SurveyFileNamePostfix;
		}

		private string BuildDirectory(string workOrderNumber, bool IsCompleted)
		{
			// For "123456" the subfolder is "1234", while a work order shorter than four
			// characters, such as "12", is used whole.
			var directoryPath = Path.Combine(RootFolder, IsCompleted ? CompletedPath : PendingPath,
				workOrderNumber.Substring(0, workOrderNumber.Length >= WorkOrderPrefixCount ? WorkOrderPrefixCount : workOrderNumber.Length));
			// The folder is created on every call, including reads from GetSurvey, and a folder
			// that already exists is left as is.
			Directory.CreateDirectory(directoryPath);
			return directoryPath;
		}
	}
}
