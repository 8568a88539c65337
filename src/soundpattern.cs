[System.Xml.Serialization.XmlTypeAttribute(TypeName="sound-pattern", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum soundpattern {

    none,

    pattern_0,

    pattern_1,

    pattern_2,

    pattern_3,

    pattern_4,

    pattern_5,

    pattern_6,

    pattern_7,

    pattern_8,

    pattern_9,

    pattern_10,

    pattern_a,

    pattern_b,

    pattern_c,

    pattern_d,

    pattern_e,

    error,

    paper_end,
}
