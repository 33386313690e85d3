using System.Collections.Generic;
using Google.ProtocolBuffers;

namespace ExcelAddIn.FormulaData
{
    // Protocol buffer messages of the request (umbrella class PlatformPara), written from what PlatformParamPack sets:
    //   message ParaVecTrans {
    //     repeated PlatformParaTrans vecPara = 1; optional string strLocale = 2; optional string strPCInfo = 3;
    //     optional string strDateFmt = 4;
    //     message PlatformParaTrans {
    //       enum DataTypeInfo { Security_Info = 1; Data_Point = 2; Time_Point = 3; Time_Period = 4; }
    //       optional DataTypeInfo enumDataTypeInfo = 1; optional string strDataTypeExpress = 2; optional string chKey = 3;
    //       optional string chDataPoint = 4; optional string chStart = 5; optional string chEnd = 6;
    //       optional int32 wRowOffSet = 7; optional int32 wColOffSet = 8; optional int32 iRow = 9; optional int32 iCol = 10;
    //       optional string strVersion = 11; optional string strStyleBoxType = 12; optional string strUser = 13;
    //       optional string strPSW = 14; optional int32 iSecurityUsed = 15; optional int32 iDataPointIDUsed = 16;
    //       optional string strFomula = 17; repeated IXTEVIKParam pMSTSParam = 18;
    //       message IXTEVIKParam { optional string strParaName = 1; optional string strParaContent = 2; }
    //     }
    //   }
    public sealed class ParaVecTrans : GeneratedMessage<ParaVecTrans, ParaVecTrans.Builder>
    {
        private readonly List<Types.PlatformParaTrans> vecPara = new List<Types.PlatformParaTrans>();
        private string strLocale, strPCInfo, strDateFmt;

        public IList<Types.PlatformParaTrans> VecParaList => vecPara.AsReadOnly();
        public int VecParaCount => vecPara.Count;
        public Types.PlatformParaTrans GetVecPara(int index) => vecPara[index];
        public string StrLocale => strLocale ?? "";
        public string StrPCInfo => strPCInfo ?? "";
        public string StrDateFmt => strDateFmt ?? "";

        public override void WriteTo(CodedOutputStream output)
        {
            foreach (var para in vecPara) output.WriteMessage(1, para);
            if (strLocale != null) output.WriteString(2, strLocale);
            if (strPCInfo != null) output.WriteString(3, strPCInfo);
            if (strDateFmt != null) output.WriteString(4, strDateFmt);
        }

        public sealed class Builder : GeneratedBuilder<ParaVecTrans, Builder>
        {
            private ParaVecTrans result = new ParaVecTrans();

            public Builder AddVecPara(Types.PlatformParaTrans value) { result.vecPara.Add(value); return this; }
            public Builder SetStrLocale(string value) { result.strLocale = value; return this; }
            public Builder SetStrPCInfo(string value) { result.strPCInfo = value; return this; }
            public Builder SetStrDateFmt(string value) { result.strDateFmt = value; return this; }

            public override ParaVecTrans Build() => result;

            public override Builder MergeFrom(CodedInputStream input)
            {
                uint tag;
                while ((tag = input.ReadTag()) != 0)
                {
                    switch (WireFormat.GetTagFieldNumber(tag))
                    {
                        case 1:
                            var para = new Types.PlatformParaTrans.Builder();
                            input.ReadMessage(para);
                            AddVecPara(para.Build());
                            break;
                        case 2: result.strLocale = input.ReadString(); break;
                        case 3: result.strPCInfo = input.ReadString(); break;
                        case 4: result.strDateFmt = input.ReadString(); break;
                        default: input.SkipField(); break;
                    }
                }
                return this;
            }
        }

        public static class Types
        {
            public sealed class PlatformParaTrans : GeneratedMessage<PlatformParaTrans, PlatformParaTrans.Builder>
            {
                private readonly string[] strings = new string[19];
                private readonly int?[] ints = new int?[19];
                private readonly List<Types.IXTEVIKParam> pMSTSParam = new List<Types.IXTEVIKParam>();

                private string Str(int field) => strings[field] ?? "";
                private int Int(int field) => ints[field] ?? 0;

                public Types.DataTypeInfo EnumDataTypeInfo => ints[1].HasValue ? (Types.DataTypeInfo)ints[1].Value : Types.DataTypeInfo.Security_Info;
                public string StrDataTypeExpress => Str(2);
                public string ChKey => Str(3);
                public string ChDataPoint => Str(4);
                public string ChStart => Str(5);
                public string ChEnd => Str(6);
                public int WRowOffSet => Int(7);
                public int WColOffSet => Int(8);
                public int IRow => Int(9);
                public int ICol => Int(10);
                public string StrVersion => Str(11);
                public string StrStyleBoxType => Str(12);
                public string StrUser => Str(13);
                public string StrPSW => Str(14);
                public int ISecurityUsed => Int(15);
                public int IDataPointIDUsed => Int(16);
                public string StrFomula => Str(17);
                public IList<Types.IXTEVIKParam> PMSTSParamList => pMSTSParam.AsReadOnly();
                public int PMSTSParamCount => pMSTSParam.Count;

                public override void WriteTo(CodedOutputStream output)
                {
                    for (int field = 1; field <= 17; field++)
                    {
                        if (ints[field].HasValue) output.WriteInt32(field, ints[field].Value);
                        else if (strings[field] != null) output.WriteString(field, strings[field]);
                    }
                    foreach (var param in pMSTSParam) output.WriteMessage(18, param);
                }

                public sealed class Builder : GeneratedBuilder<PlatformParaTrans, Builder>
                {
                    private PlatformParaTrans result = new PlatformParaTrans();

                    private Builder SetStr(int field, string value) { result.strings[field] = value; return this; }
                    private Builder SetInt(int field, int value) { result.ints[field] = value; return this; }

                    public Builder SetEnumDataTypeInfo(Types.DataTypeInfo value) => SetInt(1, (int)value);
                    public Builder SetStrDataTypeExpress(string value) => SetStr(2, value);
                    public Builder SetChKey(string value) => SetStr(3, value);
                    public Builder SetChDataPoint(string value) => SetStr(4, value);
                    public Builder SetChStart(string value) => SetStr(5, value);
                    public Builder SetChEnd(string value) => SetStr(6, value);
                    public Builder SetWRowOffSet(int value) => SetInt(7, value);
                    public Builder SetWColOffSet(int value) => SetInt(8, value);
                    public Builder SetIRow(int value) => SetInt(9, value);
                    public Builder SetICol(int value) => SetInt(10, value);
                    public Builder SetStrVersion(string value) => SetStr(11, value);
                    public Builder SetStrStyleBoxType(string value) => SetStr(12, value);
                    public Builder SetStrUser(string value) => SetStr(13, value);
                    public Builder SetStrPSW(string value) => SetStr(14, value);
                    public Builder SetISecurityUsed(int value) => SetInt(15, value);
                    public Builder SetIDataPointIDUsed(int value) => SetInt(16, value);
                    public Builder SetStrFomula(string value) => SetStr(17, value);
                    public Builder AddPMSTSParam(Types.IXTEVIKParam value) { result.pMSTSParam.Add(value); return this; }

                    public override PlatformParaTrans Build() => result;

                    public override Builder MergeFrom(CodedInputStream input)
                    {
                        uint tag;
                        while ((tag = input.ReadTag()) != 0)
                        {
                            int field = WireFormat.GetTagFieldNumber(tag);
                            var wireType = WireFormat.GetTagWireType(tag);
                            if (field == 18)
                            {
                                var param = new Types.IXTEVIKParam.Builder();
                                input.ReadMessage(param);
                                AddPMSTSParam(param.Build());
                            }
                            else if (field < 18 && wireType == WireFormat.WireType.Varint) SetInt(field, input.ReadInt32());
                            else if (field < 18 && wireType == WireFormat.WireType.LengthDelimited) SetStr(field, input.ReadString());
                            else input.SkipField();
                        }
                        return this;
                    }
                }

                public static class Types
                {
                    public enum DataTypeInfo
                    {
                        Security_Info = 1,
                        Data_Point = 2,
                        Time_Point = 3,
                        Time_Period = 4
                    }

                    public sealed class IXTEVIKParam : GeneratedMessage<IXTEVIKParam, IXTEVIKParam.Builder>
                    {
                        private string strParaName, strParaContent;

                        public string StrParaName => strParaName ?? "";
                        public string StrParaContent => strParaContent ?? "";

                        public override void WriteTo(CodedOutputStream output)
                        {
                            if (strParaName != null) output.WriteString(1, strParaName);
                            if (strParaContent != null) output.WriteString(2, strParaContent);
                        }

                        public sealed class Builder : GeneratedBuilder<IXTEVIKParam, Builder>
                        {
                            private IXTEVIKParam result = new IXTEVIKParam();

                            public Builder SetStrParaName(string value) { result.strParaName = value; return this; }
                            public Builder SetStrParaContent(string value) { result.strParaContent = value; return this; }

                            public override IXTEVIKParam Build() => result;

                            public override Builder MergeFrom(CodedInputStream input)
                            {
                                uint tag;
                                while ((tag = input.ReadTag()) != 0)
                                {
                                    switch (WireFormat.GetTagFieldNumber(tag))
                                    {
                                        case 1: result.strParaName = input.ReadString(); break;
                                        case 2: result.strParaContent = input.ReadString(); break;
                                        default: input.SkipField(); break;
                                    }
                                }
                                return this;
                            }
                        }
                    }
                }
            }
        }
    }
}
