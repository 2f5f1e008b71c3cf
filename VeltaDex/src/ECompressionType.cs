/*
 * Compression kinds numbered 0 to 11 by declaration order, so ECompressionTypeCOUNT is 12.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    public enum ECompressionType
    {
        ECompressionType_AVIUncompress,
        ECompressionType_AVICompress,
        ECompressionType_DVAVI,
        ECompressionType_MPEG1,
        ECompressionType_ASF,
        ECompressionType_DivXAVI,
        ECompressionType_ASFmuveeCustom,
        ECompressionType_QT,
        ECompressionType_Flv,
        ECompressionType_IPP,
        ECompressionType_MPEG4_Dicas,
        ECompressionType_MPEG4_Emuzed,
        /// <summary>
        /// Inserting a member above this shifts every later number.
        /// </summary>
        ECompressionTypeCOUNT
    }
}
