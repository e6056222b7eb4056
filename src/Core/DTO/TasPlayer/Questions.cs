/*
 * Defines transfer objects with lowercase names for a test player. They cover choice and value
 * question parts with their answer parts, plus a note and a set of answers, each tied to a test
 * session and a question by Guid.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Core.DTO.TasPlayer
{
    public class ChoiceQuestionPartContext
    {
        public Guid id { get; set; }
        public string text { get; set; }
        public List<ChoiceAnswerPartContext> answerparts { get; set; }
    }

    public class ChoiceAnswerPartContext
    {
        public Guid id { get; set; }
        public string text { get; set; }
        public bool selected { get; set; }
        public bool correct { get; set; }
        public string correctionViewTooltip { get; set; }
    }

    public class ValueQuestionPartContext
    {
        public Guid id { get; set; }
        public List<ValueAnswerPartContext> answerparts { get; set; }
    }

    public class ValueAnswerPartContext
    {
        public int subtype { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Both bounds are kept as strings, so nothing here checks that they are numeric or that
        /// the lower one is below the upper.
        /// </summary>
        public string lowerbound { get; set; }
        public string upperbound { get; set; }
        public bool withoutyear { get; set; }
        public bool intonly { get; set; }
        public bool correct { get; set; }
        public string correctionViewTooltip { get; set; }
    }

    public class QuestionNoteContext
    {
        public Guid testsession_id { get; set; }
        public Guid question_id { get; set; }
        public string note { get; set; }
    }

    public class PartAnswerContext
    {
        /// <summary>
        /// The part id is a string here, while question parts use Guid ids, and answers is one
        /// string per part rather than a list.
        /// </summary>
        public string partid { get; set; }
        public string answers { get; set; }
    }

    public class QuestionAnswerContext
    {
        public Guid testsession_id { get; set; }
        public Guid question_id { get; set; }
        public List<PartAnswerContext> partanswers { get; set; }
    }
}
