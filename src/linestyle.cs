[System.Xml.Serialization.XmlTypeAttribute(TypeName="line-style", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum linestyle {

    thin,

    medium,

    thick,

    thin_double,

    medium_double,

    thick_double,
}
