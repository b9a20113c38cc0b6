namespace SqlScripDBLogic
{
    /// <summary>
    /// Represents the scripter options container entity
    /// </summary>
    public class ScripterOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScripterOptions"/> class.
        /// </summary>
        public ScripterOptions()
        {
            UsePlainText = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use plain text].
        /// </summary>
        /// <value><c>true</c> if [use plain text]; otherwise, <c>false</c>.</value>
        public bool UsePlainText { get; set; }
    }
}
