/*
 * The practice's medical-history questionnaire: an introduction and questions, each with one or
 * more answer fields (text, yes/no, or a pick list). The server sends it as XmlSerializer text of
 * MedHistoryTemplate; the answer blocks are also what the answer controls bind to.
 */
using System.Collections.Generic;

namespace ELLERA.Common.Models
{
    public class MedHistoryTemplate
    {
        public MedHistoryTemplate()
        {
            this.Questions = new List<MedHistoryQuestionBlock>();
        }

        public string Introduction { get; set; }
        public List<MedHistoryQuestionBlock> Questions { get; set; }
    }

    public class MedHistoryQuestionBlock
    {
        public MedHistoryQuestionBlock()
        {
            this.Answers = new List<MedHistoryAnswerBlock>();
        }

        public string Question { get; set; }
        public List<MedHistoryAnswerBlock> Answers { get; set; }
    }

    public class MedHistoryAnswerBlock
    {
        public MedHistoryAnswerBlock()
        {
            this.ValueList = new List<MedHistoryPickerValue>();
        }

        public string Label { get; set; }
        public MedHistoryFieldTypeEnum FieldType { get; set; }
        public int MaxLength { get; set; }
        public List<MedHistoryPickerValue> ValueList { get; set; }

        /// <summary>
        /// The answer given: text for a text field, the switch for a yes/no field, the index of
        /// the chosen value for a pick list.
        /// </summary>
        public string Answer { get; set; }
        public bool BoolAnswer { get; set; }
        public int IntAnswer { get; set; } = -1;
    }

    public class MedHistoryPickerValue
    {
        public string PickerValue { get; set; }
    }
}
