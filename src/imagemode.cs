[System.Xml.Serialization.XmlTypeAttribute(TypeName="image-mode", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum imagemode {

    mono,

    gray16,
}
