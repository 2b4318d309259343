/*
 * Declares transitions between questions. ITransitionService maps a Property to a string result.
 * ITransition is a node with Previous and Next links that holds a QuestionTransition, evaluates it
 * against a Property, and returns an ITransition from LastElement.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace MILEFEN.Survey.Services
{
    public interface ITransitionService
    {
        string TransitionNext(Property property);
    }


    public interface ITransition
    {
        ITransition Previous { get; set; }
        ITransition Next { get; set; }
        QuestionTransition QuestionTransition { get; set; }
        String EvaluateTransition(Property property);
        ITransition LastElement();
    }
}
