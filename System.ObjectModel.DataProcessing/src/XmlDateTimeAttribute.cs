namespace System.Xml.Serialization
{
    /// <summary>
    /// Names the format in which a date property or field is written and read as text
    /// (DateConverter.ConvertFrom takes it from the property's attributes).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class XmlDateTimeAttribute : Attribute
    {
        public string Format { get; set; }
    }
}
