using System;

namespace WelteRex.Device
{
    /// <summary>
    /// Hold the arguments needed by <see cref="DynamicLoader.CreateInstance&lt;T&gt;(DynamicLoaderBits bits)"/>
    /// to facilitate spawning an instance of a class dynamically.
    /// </summary>
    public class DynamicLoaderBits
    {
        /// <summary>
        /// Get the name of the dll file containing the instantiable class.
        /// </summary>
        /// <value>The name of the DLL.</value>
        public string DllName { get; private set; }

        /// <summary>
        /// Get the version of the DLL that should be used.
        /// </summary>
        /// <value>The version of the DLL.</value>
        public Version Version { get; private set; }

        /// <summary>
        /// Get the fully qualified name of the class that should be instantiated.
        /// </summary>
        /// <value>The name of the class.</value>
        public string ClassName { get; private set; }

        /// <summary>
        /// Get the arguments that are needed to spawn the instance of the class.
        /// </summary>
        /// <value>The constructor arguments.</value>
        public string[] Parameters { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicLoaderBits"/> class.
        /// </summary>
        public DynamicLoaderBits()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicLoaderBits"/> class
        /// and parses the given string to retreive the loader bits.
        /// </summary>
        /// <param name="classInfo">The class info to be parsed.</param>
        /// <example>CONNECTION|1.0.0.0|WelteRex.Device.ETM55X|</example>
        /// <exception cref="ArgumentOutOfRangeException">The given string was not well formed.</exception>
        public DynamicLoaderBits(string classInfo)
        {
            // Parse returns false only when fewer than three fields are found; a malformed version
            // field surfaces as the exception thrown by the Version constructor instead.
            if (!Parse(classInfo))
                throw new ArgumentOutOfRangeException(
                    String.Format("Class info string ({0}) is not well formed", classInfo));
        }

        /// <summary>
        /// Parses the given string to retreive the dynamic loader bits.
        /// The pattern follows th following example:
        /// CONNECTION|1.0.0.0|WelteRex.Device.ETM55X|
        /// The following characters are possible delimiters ['!', '|', '%'].
        /// </summary>
        /// <param name="classInfo">The class info to be parsed.</param>
        /// <returns>Whether the string was well formed and could be parsed successfully.</returns>
        public bool Parse(string classInfo)
        {
            // The three delimiters are interchangeable and may be mixed within one string, so
            // "A!1.0|B%x" splits into the same four fields as the pipe-only form.
            char[] pattern = { '!', '|', '%' };
            // A trailing delimiter, as in the documented example, yields an empty final field,
            // which ends up as one empty entry in Parameters.
            string[] split = classInfo.Split(pattern);
            // Name, version and class are mandatory; anything beyond the third field is treated as
            // a constructor argument.
            if (split.Length < 3)
                return false;

            DllName = split[0];
            // Throws for text that is not a dotted version with two to four numeric parts, and for
            // an empty field.
            Version = new Version(split[1]);
            ClassName = split[2];

            // Zero extra fields gives an empty array, never null, once Parse has succeeded.
            Parameters = new string[split.Length - 3];
            for (int i = 3; i < split.Length; ++i)
            {
                Parameters[i - 3] = split[i];
            }

            return true;
        }
    }
}
