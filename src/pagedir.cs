[System.Xml.Serialization.XmlTypeAttribute(TypeName="page-dir", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum pagedir {

    left_to_right,

    bottom_to_top,

    right_to_left,

    top_to_bottom,
}
