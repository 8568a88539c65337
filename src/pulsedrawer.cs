[System.Xml.Serialization.XmlTypeAttribute(TypeName="pulse-drawer", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum pulsedrawer {

    drawer_1,

    drawer_2,
}
