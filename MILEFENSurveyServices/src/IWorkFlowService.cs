/*
 * Declares workflow navigation keyed by asset type, returning the first question and each
 * transition as strings.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;

namespace MILEFEN.Survey.Services
{
	public interface IWorkFlowService
	{
		void LoadWorkFlow(string assetType);
		string FirstQuestion(bool useSecondaryStart);
		string Transition(string questionId, Property property);
		string AssetType { get; }
	}
}
