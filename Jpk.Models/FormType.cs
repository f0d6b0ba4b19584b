namespace Jpk
{
    /// <summary>
    /// A form code with its schema version, e.g. "JPK_VAT (1)" and "1-0".
    /// </summary>
    public class FormType
    {
        public string Code { get; set; }

        public string Version { get; set; }

        public FormType()
        {
        }

        public FormType(string code, string version)
        {
            Code = code;
            Version = version;
        }
    }
}
