[System.Xml.Serialization.XmlTypeAttribute(TypeName="pulse-time", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum pulsetime {

    pulse_100,

    pulse_200,

    pulse_300,

    pulse_400,

    pulse_500,
}
