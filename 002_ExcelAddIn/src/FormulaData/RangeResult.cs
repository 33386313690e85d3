/*
 * Holds a rectangular grid of cell results for Excel, where each cell has content text, an
 * ExcelType and an integer color. Callers create the grid with a size, fill cells through
 * setResultElement, then read it back in one of three ways: as the raw arrays, as a flat object
 * array for a single row or column, or as one converted top-left value. Writes outside the grid
 * are ignored, and reads outside it return an empty or failure result. followNOValueSetting
 * replaces a lone not-available text with the user's no-value display.
 */
using System;
using ExcelDna.Integration;
using MIMICShared;
using System.Drawing;
using ExcelAddIn.DataObject;
using ExcelAddIn.Utils;
using System.Globalization;

namespace ExcelAddIn.FormulaData
{
	[Serializable]
	public class RangeResult 
	{
		private readonly string [,] contents;
		private readonly ExcelType[,] types;
		private readonly int[,] colors;
		private int rows;
		private int columns;
		/// <summary>
		/// Not assigned here, so it is 0, the same as the default of every new colors cell; a cell
		/// only counts as styled once a nonzero color is set.
		/// </summary>
		public static readonly int FONT_STYLE_COLORLESS;

		private RangeResult ( ) { }

		public RangeResult ( int row, int column ) 
		{
			contents = new string[row, column];
			types =  new ExcelType[row, column];
			colors = new int[row, column];
			rows = row;
			columns = column;
		}

		public bool hasFontStyleType ( ) 
		{
			// Only the private parameterless constructor leaves the arrays null.
			if ( colors == null )
				return false;
			for ( int i = 0; i < rows; i++ )
				for ( int j = 0; j < columns; j++ )
					if ( colors[i, j] != FONT_STYLE_COLORLESS )
						return true;
			return false;
		}
		public void setResultElement ( int row, int column, ResultContent content ) 
		{
			// For example, row 2 in a 2-row grid fails this check and the write is dropped.
			if ( rows < row + 1 || columns < column + 1 )
				return;
			contents[row, column] = content.Content;
			types[row, column] = content.Type;
			colors[row, column] = content.Color;
		}

		private bool getContentElement ( int row, int column, ref string content, ref string type, ref int color ) 
		{
			if ( rows < row + 1 || columns < column + 1 )
				return false;
			content = contents[row, column].ToString ( );
			type = types[row, column].ToString ( );
			color = colors[row, column];
			return true;
		}

		private bool isNumType ( string typeStr ) 
		{
			// Type text that cannot be parsed as an ExcelType counts as not numeric.
			ExcelType Etype = ExcelType.TEXT_TYPE;
			try 
			{
				Etype = (ExcelType)Enum.Parse ( typeof (ExcelType), typeStr );
			}
			catch ( Exception ex ) 
			{
				Helper.LogDebug ( string.Format ( "Error occured while parse ExcelType {0}, {1}", typeStr, ex.Message ) );
				return false;
			}
			if ( Etype != ExcelType.NUM_TYPE )
				return false;
			return true;
		}

		public bool allNumberType ( ) 
		{
			// Only a single row or column qualifies, and 1x1 counts as both; a 2x3 grid returns
			// false at once.
			if ( rows != 1 && columns != 1 )
				return false;
			for ( int i = 0; i < rows; i++ )
				for ( int j = 0; j < columns; j++ ) 
				{
					string type = types[i, j].ToString ( );
					if ( !isNumType ( type ) )
						return false;
				}
			return true;
		}

		public object [] combineData2Array ( ) 
		{
			if ( rows != 1 && columns != 1 )
				return null;
			// Cells are flattened row by row at i*columns+j, so cell (0,2) of a 1x3 row lands at
			// index 2.
			var data = new object[rows*columns];
			for ( int i = 0; i < rows; i++ )
				for ( int j = 0; j < columns; j++ ) 
				{
					var num = new object( );
					var c = contents[i, j];
					try 
					{
						// An empty cell stays an empty string, and text that fails to parse keeps
						// the plain object placeholder after being logged.
						if ( !string.IsNullOrEmpty ( c ) )
							num = Double.Parse ( c , System.Globalization.CultureInfo.InvariantCulture );
						else
							num = "";
					}
					catch ( Exception ex ) 
					{
						Helper.LogError ( "Unexpect convert " + c +", "+ ex.Message );
					}
					data[i * columns + j] = num;
				}
			return data;
		}

		public static RangeResult followNOValueSetting ( RangeResult rs ) 
		{
			var results = rs;
			if ( rs != null && rs.getDiaplayContent() != null ) 
			{
				var contents = rs.getDiaplayContent();
				// Only a 1x1 grid whose single cell equals the localized LPT_N_A text is replaced;
				// otherwise the same instance is returned unchanged.
				if ( contents.GetLength ( 0 ) == 1 && contents.GetLength ( 1 ) == 1 && contents[0, 0].CompareTo ( XMLSetting.getTextInfo ("LPT_N_A")) == 0 ) 
				{
					results = new RangeResult ( 1, 1 );
					var result = new ResultContent ( UserSetting.GetNoValueDisplay ( ), ExcelType.TEXT_TYPE, RangeResult.FONT_STYLE_COLORLESS );

					results.setResultElement ( 0, 0, result );
				}
			}
			return results;
		}

		public object getTopLeftValue ( ) 
		{
			var content = "";
			var type = "";
			var color = 0;
			// A grid with no cells fails the bounds check and yields the no-value display.
			if ( !getContentElement ( 0, 0, ref content, ref type, ref color ) )
				return UserSetting.GetNoValueDisplay ( );
			ExcelType excelType = ExcelType.TEXT_TYPE;
			try 
			{
				excelType = (ExcelType)Enum.Parse ( typeof ( ExcelType ), type );
			}
			catch ( Exception ex ) 
			{
				Helper.LogDebug ( string.Format ( "Error occured while parse ExcelType {0}, {1}", type, ex.Message ) );
			}

			if ( excelType == ExcelType.NUM_TYPE ) 
			{
				try 
				{
					return Convert.ToDouble ( content, System.Globalization.CultureInfo.InvariantCulture );
				}
				catch ( Exception ex ) 
				{
					Helper.LogDebug ( string.Format ( "Error occured while parse double {0}, {1}", content, ex.Message ) );
					// Empty content becomes an empty cell, while any other unparsable number shows
					// the no-value display.
					if ( string.IsNullOrEmpty ( content ) ) 
					{
						return "";
					}
					return UserSetting.GetNoValueDisplay ( );
				}
			}
			else if ( excelType == ExcelType.DATE_NORMAL || excelType == ExcelType.DATE_WITHOUT_DAY || excelType == ExcelType.DATE_WITHOUT_MONTH ) 
			{
				try
				{
					return DateTime.Parse ( content , CultureInfo.InvariantCulture );
				}
				catch ( Exception ex ) 
				{
					// If the text is not a date string, it is tried as a timestamp; if both fail,
					// the raw content string is returned below.
					if ( EPIDateUtil.parseFromTimestamp ( content, out DateTime d ) ) 
					{
						return d;
					}
					Helper.LogDebug ( string.Format ( "Error occured while parse DateTime {0}, {1}", content, ex.Message ) );
				}
			}
			else if ( excelType == ExcelType.TEXT_TYPE && content.CompareTo ( XMLSetting.getTextInfo ("LPT_N_A")) == 0 ) 
			{
				// Other types, and text that does not match, return the content unchanged.
				content = UserSetting.GetNoValueDisplay ( );
			}

			return content;
		}

		public string getContentType ( int row, int column ) 
		{
			// Returns the cell's content text, not its ExcelType.
			if ( rows < row + 1 || columns < column + 1 )
				return "";
			return contents[row, column];
		}

		public string[,] getDiaplayContent ( ) 
		{
			// Returns the internal array itself, so changes made by a caller alter this result.
			return contents;
		}

		public int getRows ( ) 
		{
			return rows;
		}

		public int getColumns ( ) 
		{
			return columns;
		}

		public ExcelType[,] getDiaplayType ( ) 
		{
			return types;
		}

		public int[,] getDisplayColor ( ) 
		{
			return colors;
		}
	}
}
