/*
 * Builds a transition chain from a list of question transitions sorted by Ordinal, then evaluates
 * it for a property. TransitionNext returns the first matching target id or the no-transition
 * marker.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MILEFEN.Survey.Services
{
    public class TransitionService : ITransitionService
    {
        private ITransition TransitionHead;
        private IValidationService ValidationService;

        public TransitionService(IValidationService validationService, List<QuestionTransition> questionTransitions)
        {
            ValidationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
            // A null list is treated as empty, which leaves no head, so TransitionNext returns the
            // no-transition marker.
            BuildTransitions(questionTransitions ?? new List<QuestionTransition>());
        }

        public string TransitionNext(Property property)
        {
            return TransitionHead?.EvaluateTransition(property) ?? CommonStatic.WorkflowNoTransition;
        }

        private void BuildTransitions(List<QuestionTransition> questionTransitions)
        {
            if (!questionTransitions.Any())
            {
                TransitionHead = null;
                return;
            }
            // OrderBy is stable, so transitions with equal ordinals keep their input order.
            var orderedList = questionTransitions.OrderBy(o => o.Ordinal).ToList();
            TransitionHead = new Transition(ValidationService, orderedList.First(), null);
            // The head is excluded by reference. Each remaining item is appended at the tail found
            // by walking the whole chain, so building takes time quadratic in the list size.
            foreach (var item in orderedList.Where(o => o != TransitionHead.QuestionTransition))
            {
                // The constructor links the node into the chain, so the new object needs no
                // variable.
                new Transition(ValidationService,item, TransitionHead.LastElement());
            }
        }
    }
}
