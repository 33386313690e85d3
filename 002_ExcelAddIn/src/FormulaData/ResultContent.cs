/*
 * Holds one result cell's text, its ExcelType and an integer color as a plain mutable record, with
 * get/set properties that do no validation.
 */
using System;

namespace ExcelAddIn.FormulaData
{
    public class ResultContent
    {
        private ExcelType type;
        private int color;
        /// <summary>
        /// Starts as an empty string, so an object made with the parameterless constructor returns
        /// "" rather than null from Content, while type and color keep their default values.
        /// </summary>
        private string content = "";

        public ResultContent() { }

        public ResultContent(string content, ExcelType type, int color)
        {
            this.content = content;
            this.type = type;
            this.color = color;
        }


        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
            }
        }

        public ExcelType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public int Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

    }
}
