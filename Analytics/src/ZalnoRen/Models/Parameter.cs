namespace ZalnoRen.Models
{
    /// <summary>
    /// Class represeting a name/value pair parameter provided by the app.
    /// </summary>
    public class Parameter
	{
		//Max length of the parameter
		private const int MaxLength = 255;

        /// <summary>
        /// parameter name
        /// </summary>
        private string parameterName;

        /// <summary>
        /// parameter value
        /// </summary>
        private string parameterValue;

        /// <summary>
        /// serialization constructor
        /// </summary>
        internal Parameter()
        {
            

        }

        /// <summary>
        /// Create a new instance of a custom application parameter
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        public Parameter(string name, string value)
        {
            // Assigning through the properties applies the 255-character cap to both arguments.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets/sets the parameter name
        /// </summary>
		public string Name 
		{
			get
			{
				return this.parameterName;
			} 
			set 
			{
                // Null passes through unchanged. A longer name is silently truncated, so a
                // 300-character string keeps its first 255 characters.
                this.parameterName = value == null ? value :
                    (value.Length <= MaxLength ? value : value.Substring(0, MaxLength));
			}
		}
    
        /// <summary>
        /// gets / sets the custom parameter value
        /// </summary>
		public string Value 
		{
			get
			{
				return this.parameterValue;
			} 
			set {
                // Same rule as Name: null is kept, and values over 255 characters are cut to 255.
                this.parameterValue = value == null ? value :
                    (value.Length <= MaxLength ? value : value.Substring(0, MaxLength));
				
			}
		}
	} // end of class Parameter
}
