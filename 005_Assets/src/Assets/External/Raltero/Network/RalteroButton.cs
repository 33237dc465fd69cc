using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
    /// <summary>
    /// Provides an implementation of IRalteroButton.
    /// </summary>
    public class RalteroButton : IRalteroButton {
        const string LabelKey = "label";
        const string ActionKey = "action";
        const string ParamsKey = "params";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name='button'>
        /// Dictionary representing the button.
        /// </param>
        public RalteroButton(Dictionary<string, object> button) {
            Validation.CheckNotNull(button, "button");

            Label = new RalteroLabel(button.ContainsKey(LabelKey) ? button[LabelKey] as Dictionary<string, object> : new Dictionary<string, object>());
            Action = ValueConversion.ConvertToString(button, ActionKey, string.Empty);
            Params = (button.ContainsKey(ParamsKey) ? button[ParamsKey] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
        }

        public IRalteroLabel Label { get; private set; }

        public string Action { get; private set; }

        public Dictionary<string, object> Params { get; private set; }
    }
}
