namespace Nokia.Omsi
{
    using System.Globalization;

    /// <summary>
    /// The module interface, implemented by <see cref="Nokia.Omsi.Module.v20.OmsiModule"/>.
    /// </summary>
    public interface IModule
    {
    }

    /// <summary>
    /// The application that logs in.
    /// </summary>
    public sealed class ApplicationInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <param name="version">The application version.</param>
        public ApplicationInfo(string name, string version)
        {
            this.Name = name;
            this.Version = version;
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        public string Version { get; private set; }

        public override string ToString()
        {
            return this.Name + " " + this.Version;
        }
    }

    /// <summary>
    /// The parameters of a login.
    /// </summary>
    public sealed class LoginParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginParameters"/> class.
        /// </summary>
        public LoginParameters()
        {
            this.ProxySettings = new Nokia.Omsi.Data.ProxySettings();
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the session mode.
        /// </summary>
        public Mode Mode { get; set; }

        /// <summary>
        /// Gets or sets the culture of the session; it must be a specific culture (language and country).
        /// </summary>
        public CultureInfo CultureInfo { get; set; }

        /// <summary>
        /// Gets or sets the proxy settings.
        /// </summary>
        public Nokia.Omsi.Data.ProxySettings ProxySettings { get; set; }

        /// <summary>
        /// Gets or sets the application that logs in.
        /// </summary>
        public ApplicationInfo ApplicationInfo { get; set; }

        public override string ToString()
        {
            return string.Format("{0}UserName:{1}{0}Mode:{2}{0}Culture:{3}{0}Application:{4}", System.Environment.NewLine, this.UserName, this.Mode, this.CultureInfo, this.ApplicationInfo);
        }
    }
}
