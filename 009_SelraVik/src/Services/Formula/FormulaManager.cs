/*
 * Turns formula text into symbolized tokens linked to basket rows, validates those tokens, and
 * expands letter references into reference data and text. ValidateFormula,
 * GetFormulaReferenceInfo, GetRowSymbolFunctionData and GetFullFormula work on token lists whose
 * letter tokens carry the row links that ProcessFormula sets. ValidateFormula runs its checks in a
 * fixed order and reports only the first failure. The static RegisterFormulaType builds the
 * formula services in dependency order and registers each one in a Unity container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SelraVik.Class;
using SelraVik.MPTimeSeries.Class;
using Unity;

namespace SelraVik.Services.Formula
{
	public class FormulaManager : IFormulaManager
	{
		/// <summary>
		/// Splits formula text into tokens for ProcessFormula.
		/// </summary>
		private IFormulaTokenizer FormulaTokenizer
		{
			get;
		}

		/// <summary>
		/// Answers the token-level and whole-formula checks that ValidateFormula relies on.
		/// </summary>
		private IFormulaValidationHelper FormulaValidationHelper
		{
			get;
		}

		public FormulaManager(IFormulaTokenizer formulaTokenizer, IFormulaValidationHelper formulaValidationHelper)
		{
			this.FormulaTokenizer = formulaTokenizer;
			this.FormulaValidationHelper = formulaValidationHelper;
		}

		/// <summary>
		/// Letter tokens are linked to the basket row with the same function letter, ignoring case,
		/// as the tokens are upper-cased. The link is null when no row matches. SingleOrDefault
		/// throws if two rows share a letter.
		/// </summary>
		public IList<IFormulaTokenSymbolized> ProcessFormula(string formulaText, IEnumerable<PreviewItem> basketControlRows)
		{
			List<IFormulaTokenSymbolized> symbols = new List<IFormulaTokenSymbolized>();
			// Every token is kept, whitespace included, so the list mirrors the text in order.
			foreach (IFormulaToken formulaToken in FormulaTokenizer.TokenizeFormula(formulaText))
			{
				FormulaTokenSymbolized symbol = new FormulaTokenSymbolized { FormulaToken = formulaToken };
				if (formulaToken.TokenType == FormulaTokenType.Letter)
				{
					// The row list is searched once for each letter token; non-letter tokens get
					// no row link.
					PreviewItem basketControlRow = basketControlRows.SingleOrDefault(bcr => string.Equals(bcr.BasketRowFunctionLetter, formulaToken.FormulaTokenString, StringComparison.OrdinalIgnoreCase));
					symbol.BasketControlRow = basketControlRow;
				}

				symbols.Add(symbol);
			}

			return symbols;
		}

		/// <summary>
		/// Returns an empty string when the formula passes every check, otherwise the message of
		/// the first check that fails. The per-token checks stop at the first failure, and the
		/// parentheses, metadata and advanced checks run only while no error has been found.
		/// </summary>
		public string ValidateFormula(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, string formulaText, string currentFormulaLetter, IList<string> usedLetters)
		{
			string result = string.Empty;
			// Null, empty or all-whitespace text fails before any token is examined.
			if(string.IsNullOrWhiteSpace(formulaText))
			{
				result = "The formula string cannot be empty.";
				return result;
			}

			bool firstTokenFlag = true;
			// Starting from Whitespace lets IsValidSuccessorToken judge the first real token as if
			// nothing came before it.
			FormulaTokenType previousType = FormulaTokenType.Whitespace;
			foreach (IFormulaTokenSymbolized symbol in symbolizedFormulaTokens)
			{
				FormulaTokenType currentType = symbol.FormulaToken.TokenType;
				string tokenString = symbol.FormulaToken.FormulaTokenString;
				// Whitespace is skipped entirely, so it neither fails a check nor breaks
				// adjacency: A B is checked as a Letter followed by a Letter.
				if (currentType == FormulaTokenType.Whitespace) continue;
				if (currentType == FormulaTokenType.Invalid)
				{
					result = "An invalid character is specified in the formula.";
					break;
				}

				// This runs for every token type, before the letter-specific checks below.
				if (!FormulaValidationHelper.IsValidFunctionLetterToken(tokenString, currentType))
				{
					result = "This row letter or formula doesn't exist. Please try something else.";
					break;
				}

				// Letter tokens are upper-cased, so both checks below ignore the case of the row
				// letters.
				if (currentType == FormulaTokenType.Letter && !usedLetters.Any(s => s.Equals(tokenString, StringComparison.OrdinalIgnoreCase)))
				{
					result = "The formula references a letter that does not exist in the basket.";
					break;
				}

				if (currentType == FormulaTokenType.Letter && tokenString.Equals(currentFormulaLetter, StringComparison.OrdinalIgnoreCase))
				{
					result = "The formula cannot reference itself.";
					break;
				}

				decimal tokenTypeValue;
				// Parsing uses the current culture, so the accepted decimal and group separators
				// follow the machine's settings. NumberStyles.Number also allows a leading or
				// trailing sign, surrounding whitespace and thousands separators.
				if (currentType == FormulaTokenType.Number && !decimal.TryParse(tokenString, NumberStyles.Number, CultureInfo.CurrentCulture, out tokenTypeValue))
				{
					result = "An invalid numeric string is specified in the formula.";
					break;
				}

				// The first non-whitespace token is checked exactly once.
				if (firstTokenFlag)
				{
					if (!FormulaValidationHelper.IsValidFirstToken(currentType))
					{
						result = "The formula cannot begin with the specified character.";
						break;
					}

					firstTokenFlag = false;
				}

				// Compares by reference against the final non-whitespace token, searching the list
				// again on each pass. A single-token formula is therefore checked both as the
				// first and as the last token.
				if (symbol == symbolizedFormulaTokens.Last(s => s.FormulaToken.TokenType != FormulaTokenType.Whitespace) && !FormulaValidationHelper.IsValidLastToken(currentType))
				{
					result = "The formula cannot end with the specified character.";
					break;
				}

				if (!FormulaValidationHelper.IsValidSuccessorToken(previousType, currentType))
				{
					result = "Succeeding characters in the formula are not valid.";
					break;
				}

				previousType = currentType;
			}

			if (string.IsNullOrEmpty(result))
			{
				// Balance is checked on the raw text rather than on the tokens.
				if (!FormulaValidationHelper.CheckForBalancedParentheses(formulaText))
					result = "The formula has imbalanced parentheses.";
			}

			// These two checks look at the whole token list. They run last, on a formula whose
			// tokens and parentheses are already known to be well formed, because the layer and
			// tree building of the advanced check cannot handle broken formulas.
			if (string.IsNullOrEmpty(result) && !FormulaValidationHelper.HasNoMetadata(symbolizedFormulaTokens))
			{
				result = "The formula cannot reference a metadata column.";
			}

			if (string.IsNullOrEmpty(result) && !FormulaValidationHelper.IsValidAdvancedFormula(symbolizedFormulaTokens))
			{
				result = "The formula contains incorrect parameters or misses some required parameters.";
			}

			return result;
        }

        /// <summary>
        /// Returns one entry for each referenced row, keyed by the row's own
        /// BasketRowFunctionLetter, including rows reached through nested function rows. Letters
        /// without a linked row are skipped. The counter is passed by value and caps nesting at
        /// 1000 levels.
        /// </summary>
        public Dictionary<string, Tuple<string, string, string>> GetFormulaReferenceInfo(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0)
		{
            recursionCounter++;
            if (recursionCounter > 1000)
            {
                throw new OverflowException("Recursion overflow getting Reference Info.");
            }
			Dictionary<string, Tuple<string, string, string>> referenceInfo = new Dictionary<string, Tuple<string, string, string>>();

			foreach (IFormulaTokenSymbolized symbol in symbolizedFormulaTokens)
			{
				if (symbol.FormulaToken.TokenType == FormulaTokenType.Letter)
				{
					PreviewItem basketControlRow = symbol.BasketControlRow;
					if (basketControlRow != null)
					{ 
						if (basketControlRow.BasketRowIsFunction)
						{
                            var subReferenceInfo = GetFormulaReferenceInfo(basketControlRow.BasketRowSymbolizedFormulaTokens, recursionCounter);
							// Nested entries are added only for letters not yet present, so the
							// first entry found for a letter is kept, and Concat with ToDictionary
							// builds a new dictionary each time. Example: for A + B, where B is a
							// function row over C, the result gains A, then C from B's tokens,
							// then B.
							referenceInfo = referenceInfo.Concat(subReferenceInfo.Where(x => !referenceInfo.Keys.Contains(x.Key)))
                                .ToDictionary(x => x.Key, x => x.Value);
						}
						Tuple<string, string, string> tuple = basketControlRow.GetReferenceInfo();
						// A direct reference always overwrites, so a row's own entry replaces any
						// copy brought in by a nested formula.
						referenceInfo[basketControlRow.BasketRowFunctionLetter] =  tuple; 									
					}
				}
			}
			return referenceInfo;
		}

		/// <summary>
		/// Rebuilds the formula text from its tokens, writing each letter as the linked row's
		/// BasketRowFunctionLetter so that letters take the row's casing; whitespace tokens are
		/// kept. Every letter token needs its row linked.
		/// </summary>
		public string GetRowSymbolFunctionData(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens)
		{
			StringBuilder rowSymbolFunctionData = new StringBuilder();
			foreach (IFormulaTokenSymbolized symbol in symbolizedFormulaTokens)
			{
				if (symbol.FormulaToken.TokenType == FormulaTokenType.Letter)
				{
					PreviewItem basketControlRow = symbol.BasketControlRow;
					rowSymbolFunctionData.Append(basketControlRow.BasketRowFunctionLetter);
				}
				else
				{
					rowSymbolFunctionData.Append(symbol.FormulaToken.FormulaTokenString);
				}
			}

			return rowSymbolFunctionData.ToString();
        }

        /// <summary>
        /// Expands the formula into text in which each letter becomes a bracketed block. A function
        /// row is replaced by its own expanded formula; any other row becomes FeedName,
        /// BasketRowSymbolFunctionData and SelectedColumnText joined with |. Each block ends with ]
        /// and a line break, so A*2 with A a plain row gives [feed|data|column], a line break, then
        /// *2. The counter caps nesting at 1000 levels.
        /// </summary>
        public string GetFullFormula(IList<IFormulaTokenSymbolized> symbolizedFormulaTokens, int recursionCounter = 0)
        {
            recursionCounter++;
            if (recursionCounter > 1000)
            {
                throw new OverflowException("Recursion overflow getting full formula.");
            }
            StringBuilder formulaFull = new StringBuilder();
            
            foreach (IFormulaTokenSymbolized symbol in symbolizedFormulaTokens)
            {
                if (symbol.FormulaToken.TokenType == FormulaTokenType.Letter)
                {
                    PreviewItem basketControlRow = symbol.BasketControlRow;
                    if (basketControlRow.BasketRowIsFunction)
                    {
                        formulaFull.Append('[').Append(GetFullFormula(basketControlRow.BasketRowSymbolizedFormulaTokens, recursionCounter)).AppendLine(']'.ToString());
                    }
                    else
                    {
                        formulaFull.Append('[').Append(basketControlRow.FeedName).Append('|').Append(basketControlRow.BasketRowSymbolFunctionData).Append('|').Append(basketControlRow.SelectedColumnText).AppendLine(']'.ToString());
                    }
                }
                else
                {
                    formulaFull.Append(symbol.FormulaToken.FormulaTokenString);
                }
            }
            
            return formulaFull.ToString();
        }
        
		/// <summary>
		/// Creates each formula service in dependency order, because each constructor receives
		/// instances built above it. It registers every instance along with a type mapping for its
		/// interface, and returns the request generator.
		/// </summary>
		public static FormulaRequestGenerator RegisterFormulaType(IUnityContainer unityContainer)
		{
			FormulaTokenTypeCalculator formulaTokenTypeCalculator = new FormulaTokenTypeCalculator();
			unityContainer.RegisterInstance<IFormulaTokenTypeCalculator>(formulaTokenTypeCalculator);
			unityContainer.RegisterType<IFormulaTokenTypeCalculator, FormulaTokenTypeCalculator>();

			FormulaTokenizer formulaTokenizer = new FormulaTokenizer(formulaTokenTypeCalculator);
			unityContainer.RegisterInstance<IFormulaTokenizer>(formulaTokenizer);
			unityContainer.RegisterType<IFormulaTokenizer, FormulaTokenizer>();

			FormulaTreeProcessor formulaTreeProcessor = new FormulaTreeProcessor();
			unityContainer.RegisterInstance<IFormulaTreeProcessor>(formulaTreeProcessor);
			unityContainer.RegisterType<IFormulaTreeProcessor, FormulaTreeProcessor>();

			FormulaTreeCalculator formulaTreeCalculator = new FormulaTreeCalculator(formulaTreeProcessor);
			unityContainer.RegisterInstance<IFormulaTreeCalculator>(formulaTreeCalculator);
			unityContainer.RegisterType<IFormulaTreeCalculator, FormulaTreeCalculator>();

			FormulaLayerHelper formulaLayerHelper = new FormulaLayerHelper();
			unityContainer.RegisterInstance<IFormulaLayerHelper>(formulaLayerHelper);
			unityContainer.RegisterType<IFormulaLayerHelper, FormulaLayerHelper>();

			FormulaLayerProcessor formulaLayerProcessor = new FormulaLayerProcessor(formulaLayerHelper);
			unityContainer.RegisterInstance<IFormulaLayerProcessor>(formulaLayerProcessor);
			unityContainer.RegisterType<IFormulaLayerProcessor, FormulaLayerProcessor>();

			FormulaLayerCalculator formulaLayerCalculator = new FormulaLayerCalculator(formulaLayerProcessor);
			unityContainer.RegisterInstance<IFormulaLayerCalculator>(formulaLayerCalculator);
			unityContainer.RegisterType<IFormulaLayerCalculator, FormulaLayerCalculator>();

			FormulaValidationHelper formulaValidationHelper = new FormulaValidationHelper(formulaLayerCalculator, formulaTreeCalculator);
			unityContainer.RegisterInstance<IFormulaValidationHelper>(formulaValidationHelper);
			unityContainer.RegisterType<IFormulaValidationHelper, FormulaValidationHelper>();

			FormulaManager formulaManager = new FormulaManager(formulaTokenizer, formulaValidationHelper);
			unityContainer.RegisterInstance<IFormulaManager>(formulaManager);
			unityContainer.RegisterType<IFormulaManager, FormulaManager>();

			FormulaRequestHelper formulaRequestHelper = new FormulaRequestHelper();
			unityContainer.RegisterInstance<IFormulaRequestHelper>(formulaRequestHelper);
			unityContainer.RegisterType<IFormulaRequestHelper, FormulaRequestHelper>();

			FormulaRequestProcessor formulaRequestProcessor = new FormulaRequestProcessor(formulaRequestHelper);
			unityContainer.RegisterInstance<IFormulaRequestProcessor>(formulaRequestProcessor);
			unityContainer.RegisterType<IFormulaRequestProcessor, FormulaRequestProcessor>();

			FormulaRequestGenerator formulaRequestGenerator = new FormulaRequestGenerator(formulaTreeCalculator, formulaLayerCalculator, formulaRequestProcessor);
			unityContainer.RegisterInstance<IFormulaRequestGenerator>(formulaRequestGenerator);
			unityContainer.RegisterType<IFormulaRequestGenerator, FormulaRequestGenerator>();

			return formulaRequestGenerator;
		}
	}
}
