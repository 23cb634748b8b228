/*
 * Defines one constant string per probe site, each named after a class, a method and a sequence
 * number, with values numbered consecutively from 1 to 10 under one shared prefix.
 */
namespace IBM.XMS.Formats.JMF
{
    internal class JMFProbeIds
    {
        internal const string JSBoxedListImpl_GetListValue_1 = "XMS_JMF_1";
        internal const string JSBoxedListImpl_SetListValue_1 = "XMS_JMF_2";
        internal const string JSchema_Initialize_1 = "XMS_JMF_3";
        internal const string JSchema_JSchema_1 = "XMS_JMF_4";
        internal const string JSCompatibleBoxList_GetListValue_1 = "XMS_JMF_5";
        internal const string JSIndirectBoxedListImpl_GetListValue_1 = "XMS_JMF_6";
        internal const string JSListImpl_Index_1 = "XMS_JMF_7";
        internal const string JSListImpl_Index_2 = "XMS_JMF_8";
        internal const string JSMessageImpl_JSMessageImpl_1 = "XMS_JMF_9";
        internal const string JSchemaInterpreterImpl_CheckSchemata_1 = "XMS_JMF_10";
    }
}
