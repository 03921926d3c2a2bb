// Stand-in for IKVM JDK types that PDFHelper names only in typeof() so the IKVM assemblies get copied.
namespace sun.text.resources.de
{
    public class FormatData_de_DE
    {
    }
}

namespace javax.tools
{
    public class SimpleJavaFileObject
    {
    }
}

namespace javax.xml.bind
{
    public class Binder
    {
    }
}

namespace javax.xml.crypto.dom
{
    public class DOMStructure
    {
    }
}

namespace com.sun.org.apache.xerces.@internal.jaxp
{
    public class SAXParserFactoryImpl
    {
    }
}

namespace com.sun.java_cup.@internal.runtime
{
    public class Symbol
    {
    }
}

namespace com.sun.org.apache.xml.@internal.dtm
{
    public class Axis
    {
    }
}
