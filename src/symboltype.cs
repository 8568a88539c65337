[System.Xml.Serialization.XmlTypeAttribute(TypeName="symbol-type", Namespace="http://www.epson-pos.com/schemas/2011/03/epos-print")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum symboltype {

    pdf417_standard,

    pdf417_truncated,

    qrcode_model_1,

    qrcode_model_2,

    qrcode_micro,

    maxicode_mode_2,

    maxicode_mode_3,

    maxicode_mode_4,

    maxicode_mode_5,

    maxicode_mode_6,

    gs1_databar_stacked,

    gs1_databar_stacked_omnidirectional,

    gs1_databar_expanded_stacked,

    azteccode_fullrange,

    azteccode_compact,

    datamatrix_square,

    datamatrix_rectangle_8,

    datamatrix_rectangle_12,

    datamatrix_rectangle_16,
}
