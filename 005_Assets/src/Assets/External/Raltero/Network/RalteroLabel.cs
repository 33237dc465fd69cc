using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
    /// <summary>
    /// Provides an implementation of IRalteroLabel.
    /// </summary>
    public class RalteroLabel : IRalteroLabel {
        public Dictionary<string, object> Label { get; private set; }

        const string TextKey = "text";
        const string ColorKey = "color";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name='label'>
        /// Dictionary representing Label.
        /// </param>
        public RalteroLabel(Dictionary<string, object> label) {
            Label = label;
        }

        /// <summary>
        /// Gets the text string.
        /// </summary>
        /// <returns>
        /// Text string.
        /// </returns>
        /// <value>
        /// Text string value.
        /// </value>
        public string Text {
            get {
                return ValueConversion.ConvertToString(Label, TextKey, string.Empty);
            }
        }

        /// <summary>
        /// Gets the color hexidecimal string.
        /// </summary>
        /// <returns>
        /// Color hexidecimal string.
        /// </returns>
        /// <value>
        /// Color hexidecimal string value.
        /// </value>
        public string Color {
            get {
                return ValueConversion.ConvertToString(Label, ColorKey, "#FFFFFF");
            }
        }
    }
}
