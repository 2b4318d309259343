/*
 * The root survey document: details, special instructions, assets, an asset bank, questions,
 * workflows and resources, plus a submission time. Every list and SpecialInstructions start
 * non-null, but Details starts null and SubmittedOn stays null until it is set.
 */
using System;
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    /// <summary>
    /// The class name matches the MILEFEN.Survey namespace segment, so code in other MILEFEN.Survey
    /// namespaces may need the full name to refer to it.
    /// </summary>
    public class Survey : ModelBase
    {
        public SurveyDetails Details { get; set; }
        public SpecialInstructions SpecialInstructions { get; set; } = new SpecialInstructions();
        public List<Asset> Assets { get; set; } = new List<Asset>();
        /// <summary>
        /// Same element type as Assets, but a separate list.
        /// </summary>
        public List<Asset> AssetBank { get; set; } = new List<Asset>();
        public List<Question> Questions { get; set; } = new List<Question>();
        public List<Workflow> Workflows { get; set; } = new List<Workflow>();
        public List<Resource> Resources { get; set; } = new List<Resource>();
        public DateTime? SubmittedOn { get; set; }
    }
}
