/*
 * Two immutable messages that the module sends during an action: a question for the user and a
 * progress report. Each constructor sets every property once, and each ToString builds one line
 * suitable for tracing.
 */
namespace Nokia.Omsi.Data
{
    /// <summary>
    /// A question that the module asks the user during an action.
    /// </summary>
    public sealed class UserInteraction
    {
        public UserInteraction(int dialogCode, int dialogType, string dialogTitle, string dialogMessage, string[] texts, int choiceSet)
        {
            this.DialogCode = dialogCode;
            this.DialogType = dialogType;
            this.DialogTitle = dialogTitle;
            this.DialogMessage = dialogMessage;
            this.Texts = texts;
            // The raw int is cast without a check. A value from 0 to 6 maps to a named choice, so
            // 2 becomes YesNo, while a value such as 9 stays as an unnamed enum value and prints
            // as "9".
            this.ChoiceSet = (ChoiceSet)choiceSet;
        }

        public int DialogCode { get; private set; }

        public int DialogType { get; private set; }

        public string DialogTitle { get; private set; }

        public string DialogMessage { get; private set; }

        /// <summary>
        /// The array reference is stored as given, so later changes the caller makes to that array
        /// show through this property.
        /// </summary>
        public string[] Texts { get; private set; }

        public ChoiceSet ChoiceSet { get; private set; }

        public override string ToString()
        {
            // Texts is left out of this line.
            return string.Format("Dialog:{0} Type:{1} Title:{2} Message:{3} Choices:{4}", this.DialogCode, this.DialogType, this.DialogTitle, this.DialogMessage, this.ChoiceSet);
        }
    }

    /// <summary>
    /// The progress of an action.
    /// </summary>
    public sealed class ProgressReport
    {
        public ProgressReport(int activityCode, string activityName, int activityProgress, int totalActionProgress)
        {
            this.ActivityCode = activityCode;
            this.ActivityName = activityName;
            this.ActivityProgress = activityProgress;
            this.TotalActionProgress = totalActionProgress;
        }

        public int ActivityCode { get; private set; }

        public string ActivityName { get; private set; }

        public int ActivityProgress { get; private set; }

        public int TotalActionProgress { get; private set; }

        public override string ToString()
        {
            // The % signs are added whatever the numbers are. For example, code 3, name Flash, 40
            // and 20 print as "Activity:3 Flash 40% Total:20%".
            return string.Format("Activity:{0} {1} {2}% Total:{3}%", this.ActivityCode, this.ActivityName, this.ActivityProgress, this.TotalActionProgress);
        }
    }
}
