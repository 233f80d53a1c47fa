// Stand-in for Xamarin.Forms.Xaml: the attributes code-behind files put on pages, and the XAML loader's exception.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        /// <summary>
        /// Lacks [CallerFilePath], which Xamarin.Forms puts on this parameter, so an omitted
        /// argument leaves FilePath empty instead of the source file's path.
        /// </summary>
        public XamlFilePathAttribute(string filePath = "")
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo lineInfo = null, Exception innerException = null)
            : base(Format(message, lineInfo), innerException)
        {
            XmlInfo = lineInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        static string Format(string message, IXmlLineInfo info)
        {
            if (info == null || !info.HasLineInfo())
                return message;
            return $"Position {info.LineNumber}:{info.LinePosition}. {message}";
        }
    }
}
