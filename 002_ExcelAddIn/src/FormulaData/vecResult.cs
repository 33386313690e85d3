using System.Collections.Generic;
using Google.ProtocolBuffers;

namespace ExcelAddIn.FormulaData
{
    // Protocol buffer messages of the reply (umbrella class Result), written from what FunctionResultPack reads:
    //   message vecResult {
    //     repeated ResultTrans vecResults = 1; optional string strErrorMsg = 2; optional int32 iErrorCode = 3;
    //     message ResultTrans {
    //       optional string strFomula = 1; optional string strErrorMsg = 2;
    //       optional int32 bResultFirst = 3; optional CppResultXloper resultFirst = 4;
    //       optional int32 bResultFirstRow = 5; optional CppResultXloper resultFirstRow = 6;
    //       optional int32 bResult = 7; optional CppResultXloper result = 8;
    //       message CppResultXloper {
    //         optional ResultXloper mOp = 1; optional int32 mWPosRow = 2; optional int32 mWPosCol = 3;
    //         message ResultXloper {
    //           optional ResultArray lparray = 1;
    //           message ResultArray {
    //             optional int32 rows = 1; optional int32 columns = 2; repeated XloperDetail lparray = 3;
    //             message XloperDetail { optional string str = 1; optional string num = 2; optional int32 color = 3; }
    //           }
    //         }
    //       }
    //     }
    //   }
    public sealed class vecResult : GeneratedMessage<vecResult, vecResult.Builder>
    {
        private readonly List<Types.ResultTrans> vecResults = new List<Types.ResultTrans>();
        private string strErrorMsg;
        private int? iErrorCode;

        public IList<Types.ResultTrans> VecResultsList => vecResults.AsReadOnly();
        public int VecResultsCount => vecResults.Count;
        public string StrErrorMsg => strErrorMsg ?? "";
        public int IErrorCode => iErrorCode ?? 0;

        public override void WriteTo(CodedOutputStream output)
        {
            foreach (var r in vecResults) output.WriteMessage(1, r);
            if (strErrorMsg != null) output.WriteString(2, strErrorMsg);
            if (iErrorCode.HasValue) output.WriteInt32(3, iErrorCode.Value);
        }

        public sealed class Builder : GeneratedBuilder<vecResult, Builder>
        {
            private readonly vecResult result = new vecResult();

            public Builder AddVecResults(Types.ResultTrans value) { result.vecResults.Add(value); return this; }
            public Builder SetStrErrorMsg(string value) { result.strErrorMsg = value; return this; }
            public Builder SetIErrorCode(int value) { result.iErrorCode = value; return this; }

            public override vecResult Build() => result;

            public override Builder MergeFrom(CodedInputStream input)
            {
                uint tag;
                while ((tag = input.ReadTag()) != 0)
                {
                    switch (WireFormat.GetTagFieldNumber(tag))
                    {
                        case 1:
                            var r = new Types.ResultTrans.Builder();
                            input.ReadMessage(r);
                            AddVecResults(r.Build());
                            break;
                        case 2: SetStrErrorMsg(input.ReadString()); break;
                        case 3: SetIErrorCode(input.ReadInt32()); break;
                        default: input.SkipField(); break;
                    }
                }
                return this;
            }
        }

        public static class Types
        {
            public sealed class ResultTrans : GeneratedMessage<ResultTrans, ResultTrans.Builder>
            {
                private string strFomula, strErrorMsg;
                private int? bResultFirst, bResultFirstRow, bResult;
                private Types.CppResultXloper resultFirst, resultFirstRow, result;

                public string StrFomula => strFomula ?? "";
                public string StrErrorMsg => strErrorMsg ?? "";
                public int BResultFirst => bResultFirst ?? 0;
                public Types.CppResultXloper ResultFirst => resultFirst ?? Types.CppResultXloper.DefaultInstance;
                public int BResultFirstRow => bResultFirstRow ?? 0;
                public Types.CppResultXloper ResultFirstRow => resultFirstRow ?? Types.CppResultXloper.DefaultInstance;
                public int BResult => bResult ?? 0;
                public Types.CppResultXloper Result => result ?? Types.CppResultXloper.DefaultInstance;

                public override void WriteTo(CodedOutputStream output)
                {
                    if (strFomula != null) output.WriteString(1, strFomula);
                    if (strErrorMsg != null) output.WriteString(2, strErrorMsg);
                    if (bResultFirst.HasValue) output.WriteInt32(3, bResultFirst.Value);
                    if (resultFirst != null) output.WriteMessage(4, resultFirst);
                    if (bResultFirstRow.HasValue) output.WriteInt32(5, bResultFirstRow.Value);
                    if (resultFirstRow != null) output.WriteMessage(6, resultFirstRow);
                    if (bResult.HasValue) output.WriteInt32(7, bResult.Value);
                    if (result != null) output.WriteMessage(8, result);
                }

                public sealed class Builder : GeneratedBuilder<ResultTrans, Builder>
                {
                    private readonly ResultTrans msg = new ResultTrans();

                    public Builder SetStrFomula(string value) { msg.strFomula = value; return this; }
                    public Builder SetStrErrorMsg(string value) { msg.strErrorMsg = value; return this; }
                    public Builder SetBResultFirst(int value) { msg.bResultFirst = value; return this; }
                    public Builder SetResultFirst(Types.CppResultXloper value) { msg.resultFirst = value; return this; }
                    public Builder SetBResultFirstRow(int value) { msg.bResultFirstRow = value; return this; }
                    public Builder SetResultFirstRow(Types.CppResultXloper value) { msg.resultFirstRow = value; return this; }
                    public Builder SetBResult(int value) { msg.bResult = value; return this; }
                    public Builder SetResult(Types.CppResultXloper value) { msg.result = value; return this; }

                    public override ResultTrans Build() => msg;

                    private static Types.CppResultXloper ReadXloper(CodedInputStream input)
                    {
                        var b = new Types.CppResultXloper.Builder();
                        input.ReadMessage(b);
                        return b.Build();
                    }

                    public override Builder MergeFrom(CodedInputStream input)
                    {
                        uint tag;
                        while ((tag = input.ReadTag()) != 0)
                        {
                            switch (WireFormat.GetTagFieldNumber(tag))
                            {
                                case 1: SetStrFomula(input.ReadString()); break;
                                case 2: SetStrErrorMsg(input.ReadString()); break;
                                case 3: SetBResultFirst(input.ReadInt32()); break;
                                case 4: SetResultFirst(ReadXloper(input)); break;
                                case 5: SetBResultFirstRow(input.ReadInt32()); break;
                                case 6: SetResultFirstRow(ReadXloper(input)); break;
                                case 7: SetBResult(input.ReadInt32()); break;
                                case 8: SetResult(ReadXloper(input)); break;
                                default: input.SkipField(); break;
                            }
                        }
                        return this;
                    }
                }

                public static class Types
                {
                    public sealed class CppResultXloper : GeneratedMessage<CppResultXloper, CppResultXloper.Builder>
                    {
                        internal static readonly CppResultXloper DefaultInstance = new CppResultXloper();

                        private Types.ResultXloper mOp;
                        private int? mWPosRow, mWPosCol;

                        public bool HasMOp => mOp != null;
                        public Types.ResultXloper MOp => mOp ?? Types.ResultXloper.DefaultInstance;
                        public int MWPosRow => mWPosRow ?? 0;
                        public int MWPosCol => mWPosCol ?? 0;

                        public override void WriteTo(CodedOutputStream output)
                        {
                            if (mOp != null) output.WriteMessage(1, mOp);
                            if (mWPosRow.HasValue) output.WriteInt32(2, mWPosRow.Value);
                            if (mWPosCol.HasValue) output.WriteInt32(3, mWPosCol.Value);
                        }

                        public sealed class Builder : GeneratedBuilder<CppResultXloper, Builder>
                        {
                            private readonly CppResultXloper msg = new CppResultXloper();

                            public Builder SetMOp(Types.ResultXloper value) { msg.mOp = value; return this; }
                            public Builder SetMWPosRow(int value) { msg.mWPosRow = value; return this; }
                            public Builder SetMWPosCol(int value) { msg.mWPosCol = value; return this; }

                            public override CppResultXloper Build() => msg;

                            public override Builder MergeFrom(CodedInputStream input)
                            {
                                uint tag;
                                while ((tag = input.ReadTag()) != 0)
                                {
                                    switch (WireFormat.GetTagFieldNumber(tag))
                                    {
                                        case 1:
                                            var b = new Types.ResultXloper.Builder();
                                            input.ReadMessage(b);
                                            SetMOp(b.Build());
                                            break;
                                        case 2: SetMWPosRow(input.ReadInt32()); break;
                                        case 3: SetMWPosCol(input.ReadInt32()); break;
                                        default: input.SkipField(); break;
                                    }
                                }
                                return this;
                            }
                        }

                        public static class Types
                        {
                            public sealed class ResultXloper : GeneratedMessage<ResultXloper, ResultXloper.Builder>
                            {
                                internal static readonly ResultXloper DefaultInstance = new ResultXloper();

                                private Types.ResultArray lparray;

                                public bool HasLparray => lparray != null;
                                public Types.ResultArray Lparray => lparray ?? new Types.ResultArray();

                                public override void WriteTo(CodedOutputStream output)
                                {
                                    if (lparray != null) output.WriteMessage(1, lparray);
                                }

                                public sealed class Builder : GeneratedBuilder<ResultXloper, Builder>
                                {
                                    private readonly ResultXloper msg = new ResultXloper();

                                    public Builder SetLparray(Types.ResultArray value) { msg.lparray = value; return this; }

                                    public override ResultXloper Build() => msg;

                                    public override Builder MergeFrom(CodedInputStream input)
                                    {
                                        uint tag;
                                        while ((tag = input.ReadTag()) != 0)
                                        {
                                            if (WireFormat.GetTagFieldNumber(tag) == 1)
                                            {
                                                var b = new Types.ResultArray.Builder();
                                                input.ReadMessage(b);
                                                SetLparray(b.Build());
                                            }
                                            else input.SkipField();
                                        }
                                        return this;
                                    }
                                }

                                public static class Types
                                {
                                    public sealed class ResultArray : GeneratedMessage<ResultArray, ResultArray.Builder>
                                    {
                                        private int? rows, columns;
                                        private readonly List<Types.XloperDetail> lparray = new List<Types.XloperDetail>();

                                        public int Rows => rows ?? 0;
                                        public int Columns => columns ?? 0;
                                        public IList<Types.XloperDetail> LparrayList => lparray.AsReadOnly();
                                        public int LparrayCount => lparray.Count;

                                        public override void WriteTo(CodedOutputStream output)
                                        {
                                            if (rows.HasValue) output.WriteInt32(1, rows.Value);
                                            if (columns.HasValue) output.WriteInt32(2, columns.Value);
                                            foreach (var d in lparray) output.WriteMessage(3, d);
                                        }

                                        public sealed class Builder : GeneratedBuilder<ResultArray, Builder>
                                        {
                                            private readonly ResultArray msg = new ResultArray();

                                            public Builder SetRows(int value) { msg.rows = value; return this; }
                                            public Builder SetColumns(int value) { msg.columns = value; return this; }
                                            public Builder AddLparray(Types.XloperDetail value) { msg.lparray.Add(value); return this; }

                                            public override ResultArray Build() => msg;

                                            public override Builder MergeFrom(CodedInputStream input)
                                            {
                                                uint tag;
                                                while ((tag = input.ReadTag()) != 0)
                                                {
                                                    switch (WireFormat.GetTagFieldNumber(tag))
                                                    {
                                                        case 1: SetRows(input.ReadInt32()); break;
                                                        case 2: SetColumns(input.ReadInt32()); break;
                                                        case 3:
                                                            var b = new Types.XloperDetail.Builder();
                                                            input.ReadMessage(b);
                                                            AddLparray(b.Build());
                                                            break;
                                                        default: input.SkipField(); break;
                                                    }
                                                }
                                                return this;
                                            }
                                        }

                                        public static class Types
                                        {
                                            public sealed class XloperDetail : GeneratedMessage<XloperDetail, XloperDetail.Builder>
                                            {
                                                private string str, num;
                                                private int? color;

                                                public string Str => str ?? "";
                                                public string Num => num ?? "";
                                                public int Color => color ?? 0;

                                                public override void WriteTo(CodedOutputStream output)
                                                {
                                                    if (str != null) output.WriteString(1, str);
                                                    if (num != null) output.WriteString(2, num);
                                                    if (color.HasValue) output.WriteInt32(3, color.Value);
                                                }

                                                public sealed class Builder : GeneratedBuilder<XloperDetail, Builder>
                                                {
                                                    private readonly XloperDetail msg = new XloperDetail();

                                                    public Builder SetStr(string value) { msg.str = value; return this; }
                                                    public Builder SetNum(string value) { msg.num = value; return this; }
                                                    public Builder SetColor(int value) { msg.color = value; return this; }

                                                    public override XloperDetail Build() => msg;

                                                    public override Builder MergeFrom(CodedInputStream input)
                                                    {
                                                        uint tag;
                                                        while ((tag = input.ReadTag()) != 0)
                                                        {
                                                            switch (WireFormat.GetTagFieldNumber(tag))
                                                            {
                                                                case 1: SetStr(input.ReadString()); break;
                                                                case 2: SetNum(input.ReadString()); break;
                                                                case 3: SetColor(input.ReadInt32()); break;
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
                    }
                }
            }
        }
    }
}
