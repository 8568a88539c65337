[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum font {

    font_a,

    font_b,

    font_c,

    font_d,

    font_e,

    special_a,

    special_b,
}
