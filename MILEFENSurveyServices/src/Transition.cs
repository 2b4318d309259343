/*
 * One node in a doubly linked chain of question transitions. Each node tests its rule against a
 * property and either returns its target question id or passes the property to the next node. The
 * first passing node in chain order wins, and the chain yields the no-transition marker when none
 * passes.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    public class Transition : ITransition, IDisposable
    {
        private IValidationService ValidationService;

        public ITransition Previous { get; set; }

        public ITransition Next { get; set; }

        public QuestionTransition QuestionTransition { get; set; }

        /// <summary>
        /// A non-null left sibling gets its Next set to this node, replacing whatever followed it,
        /// and Previous points back to it.
        /// </summary>
        public Transition(IValidationService validationService, QuestionTransition questionTransition, ITransition LeftSibling)
        {
            ValidationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
            QuestionTransition = questionTransition ?? throw new ArgumentNullException(nameof(questionTransition));

            if (LeftSibling != null)
            {
                LeftSibling.Next = this;
            }

            Previous = LeftSibling;
        }

        public string EvaluateTransition(Property property)
        {
            // A transition without validation is unconditional and fires immediately.
            if (QuestionTransition.Validation == null)
            {
                return QuestionTransition?.SuccessQuestionId ?? CommonStatic.WorkflowNoTransition;
            }
            // An empty or whitespace validation message counts as a pass, and that pass or fail is
            // compared with SuccessValue. For example, if Validate returns "Required" and
            // SuccessValue is false, both sides are false and this transition fires.
            if (string.IsNullOrWhiteSpace(ValidationService.Validate(property, QuestionTransition.Validation)) == QuestionTransition.SuccessValue)
            {
                return QuestionTransition?.SuccessQuestionId ?? CommonStatic.WorkflowNoTransition;
            }
            if (Next != null)
            {
                // Recurses down the chain, so evaluation depth equals the number of nodes after
                // this one.
                return Next.EvaluateTransition(property);
            }
            return CommonStatic.WorkflowNoTransition;
        }

        public ITransition LastElement()
        {
            return FindTail(this);
        }

        /// <summary>
        /// Walks Next links recursively until a node without a successor.
        /// </summary>
        private ITransition FindTail(ITransition transition)
        {
            if (transition.Next != null)
            {
                return FindTail(transition.Next);
            }
            return transition;
        }

        /// <summary>
        /// Clears only this node's references; neighbours keep their links to it.
        /// </summary>
        public void Dispose()
        {
            Previous = null;
            Next = null;
            QuestionTransition = null;
        }
    }
}
