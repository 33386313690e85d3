/*
 * Turns a formula string into a list of tokens in two stages. FindOutJSFormulas trims and
 * uppercases the text and cuts it into one-character pieces, except that a formula name found just
 * before each "(" is kept whole. Each piece is typed by the injected calculator, and runs of
 * letters and digits, or of digits and decimal points, are joined into one token. Four passes then
 * rewrite the list in a fixed order: a minus after a comma or "(" is folded into the next number,
 * adjacent letter, underscore and colon tokens are joined, quoted or bracketed spans become single
 * Text tokens, and TRUE or FALSE become Text. Each pass builds a new list but changes the token
 * objects it keeps.
 */
using SelraVik.Services;
using MIMICShared;
using SelraVik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace SelraVik
{
    public class FormulaTokenizer : IFormulaTokenizer
    {
        /// <summary>
        /// Used case-insensitively by the last pass; the quoted forms match a quoted TRUE or FALSE
        /// after the text pass has joined it with its quotes.
        /// </summary>
        public const string OPERAND_VALUE_BOOLEAN_TRUE = "TRUE";
        public const string OPERAND_VALUE_BOOLEAN_FALSE = "FALSE";
        public const string OPERAND_VALUE_BOOLEAN_TRUE_WITH_DOUBLE_QUOTE = "\"TRUE\"";
        public const string OPERAND_VALUE_BOOLEAN_FALSE_WITH_DOUBLE_QUOTE = "\"FALSE\"";

        /// <summary>
        /// Supplied through the constructor and used only to type each split piece in
        /// TokenizeFormula.
        /// </summary>
        IFormulaTokenTypeCalculator FormulaTokenTypeCalculator { get; }
    
        public FormulaTokenizer(IFormulaTokenTypeCalculator formulaTokenTypeCalculator)
        {
            this.FormulaTokenTypeCalculator = formulaTokenTypeCalculator;
        }

        /// <summary>
        /// Split a MI formula expression into tokens.
        /// </summary>
        /// <param name="formulaText">Equation formula text.</param>
        /// <returns>List of tokens the equation formula has been broken down into.</returns>
        public IList<IFormulaToken> TokenizeFormula(string formulaText)
        {
            List<IFormulaToken> tokens = new List<IFormulaToken>();
            // Null, empty and all-whitespace input give an empty list, never null.
            if (String.IsNullOrWhiteSpace(formulaText))
            {
                return tokens;
            }

            // Handle js formula letter with number or number with letter situation,such as EGSNGD1D, FOEXD1W
            var splitStrings = this.FindOutJSFormulas(formulaText);
            // Each iteration emits one token; the merge branches move i to the last piece they
            // consumed, so the loop increment resumes after the run.
            for(var i = 0; i < splitStrings.Count; ++i)
            {
                var text = splitStrings[i];
                FormulaToken token = new FormulaToken();
                token.TokenType = this.FormulaTokenTypeCalculator.GetFormulaTokenType(text);
                // A,B,C,D,1,2,3
                // combine them to A123,BC1
                if (token.TokenType == FormulaTokenType.Letter)
                {
                    // Joins the run of single-character letters and digits starting here, so
                    // "A","1","2" becomes Letter "A12". A run starting with a digit is typed
                    // Number, so "1A" gives "1" then "A". A piece longer than one character, such
                    // as a whole formula name, stops the run.
                    int nextIdx = i;
                    string letterString = String.Empty;
                    while (nextIdx < splitStrings.Count
                             && splitStrings[nextIdx].Length == 1
                            && (char.IsLetter(splitStrings[nextIdx][0])
                                || char.IsNumber(splitStrings[nextIdx][0])) )
                    {
                        letterString += splitStrings[nextIdx];
                        ++nextIdx;
                    }
                    token.FormulaTokenString = letterString;
                    i = nextIdx - 1;
                }

                // Merge only number.It show this is a decimal point.
                if (token.TokenType == FormulaTokenType.Number)
                {
                    // Joins digits and decimal points, so "1",".","5" becomes Number "1.5".
                    int nextIdx = i;
                    string numberString = String.Empty;
                    while (nextIdx < splitStrings.Count
                            && splitStrings[nextIdx].Length == 1
                            && (char.IsDigit(splitStrings[nextIdx][0])
                                || splitStrings[nextIdx][0].Equals(AddinConstants.DecimalPoint)))
                    {
                        numberString += splitStrings[nextIdx];
                        ++nextIdx;
                    }
                    token.FormulaTokenString = numberString;
                    i = nextIdx - 1;
                }
                // Every other type, including a multi-character formula name, keeps its single
                // piece as its text.
                if (token.TokenType != FormulaTokenType.Letter &&
                    token.TokenType != FormulaTokenType.Number)
                {
                    token.FormulaTokenString = splitStrings[i].ToString();
                }
                tokens.Add(token);
            }
            // The boolean pass relies on the Text tokens built by the text pass, so it must run
            // after it.
            tokens = this.FindOutAndHandleMinusNumber(tokens);
            tokens = this.MergeAdjacentLetters(tokens);
            tokens = this.FindOutAndHandleTextType(tokens);
            tokens = this.FindOutAndHandleBooleanParameter(tokens);
            return tokens;
        }

        /// <summary>
        /// Joins each run of Letter, Dash and Colon tokens into the first token of the run, which
        /// keeps its own type; e.g. "A","_","B",":","C" becomes Letter "A_B:C". The inner loop
        /// advances i together with j, so absorbed tokens are never added to the result.
        /// </summary>
        private List<IFormulaToken> MergeAdjacentLetters(List<IFormulaToken> tokens)
        {
            // Null or empty input is returned unchanged.
            if(tokens == null || tokens.Count <= 0)
            {
                return tokens;
            }

            List<IFormulaToken> newTokens = new List<IFormulaToken>();
            for(var i = 0; i < tokens.Count; ++i)
            {
                IFormulaToken token = tokens[i];
                newTokens.Add(token);
                if(token.TokenType != FormulaTokenType.Letter 
                    && token.TokenType != FormulaTokenType.Dash
                    && token.TokenType != FormulaTokenType.Colon)
                {
                    continue;
                }
                else
                {
                    int j = i + 1;
                    while(j < tokens.Count)
                    {
                        IFormulaToken nextToken = tokens[j];
                        if(nextToken.TokenType != FormulaTokenType.Letter 
                            && nextToken.TokenType != FormulaTokenType.Dash
                            && nextToken.TokenType != FormulaTokenType.Colon)
                        {
                            break;
                        }

                        token.FormulaTokenString += nextToken.FormulaTokenString;
                        ++j;
                        ++i;
                    }
                }
            }
            return newTokens;
        }
        /// <summary>
        /// Quotes are paired first and brackets second, so a bracket inside a quoted span is
        /// already part of a Text token when the bracket pass runs.
        /// </summary>
        private List<IFormulaToken> FindOutAndHandleTextType(List<IFormulaToken> tokens)
        {
            tokens = MergeToTextType(tokens, FormulaTokenType.DoubleQuotes, FormulaTokenType.DoubleQuotes);
            tokens = MergeToTextType(tokens, FormulaTokenType.LeftBracket, FormulaTokenType.RightBracket);
            return tokens;
        }

        /// <summary>
        /// Folds each token of the opening type, plus everything up to the next token of the
        /// closing type, into one Text token whose text includes both delimiters; e.g.
        /// "\"","A","B","\"" becomes Text "\"AB\"".
        /// </summary>
        private List<IFormulaToken> MergeToTextType(List<IFormulaToken> tokens 
            ,FormulaTokenType left, FormulaTokenType right )
        {
            if (tokens == null || tokens.Count <= 0)
            {
                return tokens;
            }

            List<IFormulaToken> newTokens = new List<IFormulaToken>();
            for (var i = 0; i < tokens.Count; ++i)
            {
                IFormulaToken token = tokens[i];
                newTokens.Add(token);
                if (token.TokenType != left)
                {
                    continue;
                }
                else
                {
                    var idxRight = -1;
                    for (var j = i + 1; j < tokens.Count; ++j)
                    {
                        IFormulaToken nextToken = tokens[j];
                        if (nextToken.TokenType == right)
                        {
                            idxRight = j;
                            token.FormulaTokenString += nextToken.FormulaTokenString;
                            break;
                        }

                        // Whitespace-only tokens inside the span add nothing, so a space between
                        // quoted words is not kept in the text.
                        if(!String.IsNullOrWhiteSpace(nextToken.FormulaTokenString))
                        {
                            token.FormulaTokenString += nextToken.FormulaTokenString;
                        }
                    }

                    if(idxRight != -1)
                    {
                        // Jumps past the closing token, so the absorbed tokens are left out of the
                        // new list.
                        i = idxRight;
                    }
                    // The opening token becomes Text even when no closing token follows it.
                    token.TokenType = FormulaTokenType.Text;
                }
            }
            return newTokens;
        }

        /// <summary>
        /// Marks boolean operands as Text. An unquoted TRUE or FALSE Letter token only changes
        /// type, while a Text token "\"TRUE\"" or "\"FALSE\"" loses its quotes. Both spellings
        /// therefore end as Text holding the bare word.
        /// </summary>
        private List<IFormulaToken> FindOutAndHandleBooleanParameter(List<IFormulaToken> tokens)
        {
            if (tokens == null || tokens.Count <= 0)
            {
                return tokens;
            }

            List<IFormulaToken> newTokens = new List<IFormulaToken>();
            for (var i = 0; i < tokens.Count; ++i)
            {
                IFormulaToken token = tokens[i];
                newTokens.Add(token);
                // Whitespace tokens pass through untouched.
                if(String.IsNullOrWhiteSpace(token.FormulaTokenString))
                {
                    continue;
                }
                else
                {
                    // boolean type could be changed to text
                    if(token.TokenType == FormulaTokenType.Letter)
                    {
                        if(token.FormulaTokenString.equalsIgnoreCase(OPERAND_VALUE_BOOLEAN_TRUE)
                            || token.FormulaTokenString.equalsIgnoreCase(OPERAND_VALUE_BOOLEAN_FALSE))
                        {
                            token.TokenType = FormulaTokenType.Text;
                        }
                    }
                    else if(token.TokenType == FormulaTokenType.Text)
                    {
                        if(token.FormulaTokenString.equalsIgnoreCase(OPERAND_VALUE_BOOLEAN_TRUE_WITH_DOUBLE_QUOTE))
                        {
                            token.FormulaTokenString = OPERAND_VALUE_BOOLEAN_TRUE;
                        }
                        else if(token.FormulaTokenString.equalsIgnoreCase(OPERAND_VALUE_BOOLEAN_FALSE_WITH_DOUBLE_QUOTE))
                        {
                            token.FormulaTokenString = OPERAND_VALUE_BOOLEAN_FALSE;
                        }
                    }
                }
            }
            return newTokens;
        }

        /// <summary>
        /// After each comma or left parenthesis, looks ahead past whitespace for a minus followed
        /// by a number. When both are found, the number gets a leading "-" and is appended
        /// directly, and i jumps to it, so the minus and whitespace between are dropped: "(", "-",
        /// "5" becomes "(", "-5". A minus at the very start of the formula has no comma or
        /// parenthesis before it and stays a Minus token.
        /// </summary>
        private List<IFormulaToken> FindOutAndHandleMinusNumber(List<IFormulaToken> tokens)
        {
            if (tokens == null || tokens.Count <= 0)
            {
                return tokens;
            }
            
            List<IFormulaToken> newTokens = new List<IFormulaToken>();
            for (var i = 0; i < tokens.Count; ++i)
            {
                IFormulaToken token = tokens[i];
                newTokens.Add(token);
                if (token.TokenType != FormulaTokenType.Comma && token.TokenType != FormulaTokenType.LeftParen)
                {
                    continue;
                }
                else
                {
                    var foundDash = -1;
                    var foundNumber = -1;
                    for (var j = i + 1; j < tokens.Count; ++j)
                    {
                        IFormulaToken nextToken = tokens[j];
                        if (nextToken.TokenType == FormulaTokenType.Whitespace)
                        {
                            continue;
                        }

                        if (nextToken.TokenType == FormulaTokenType.Minus)
                        {
                            foundDash = j;
                            continue;
                        }

                        // Any other token ends the lookahead without a match, so "-A" keeps its
                        // separate minus.
                        if (nextToken.TokenType != FormulaTokenType.Number)
                        {
                            break;
                        }

                        foundNumber = j;
                        break;
                    }

                    // The lookahead stops at the first number, so when both indices are set the
                    // minus always comes before the number.
                    if (foundDash != -1 && foundNumber != -1 && foundDash < foundNumber)
                    {
                        tokens[foundNumber].FormulaTokenString = "-" + tokens[foundNumber].FormulaTokenString;
                        newTokens.Add(tokens[foundNumber]);
                        i = foundNumber;
                    }
                }
            }

            return newTokens;
        }

        /// <summary>
        /// Splits the text at each "(" in turn. The trimmed segment before it is checked with
        /// JSFormulaConfig; if a formula is returned, that many characters as its Name are cut off
        /// the segment's end and emitted as one piece, and the rest goes out one character at a
        /// time. The "(" itself follows as its own piece, and text after the last "(" is emitted
        /// one character per piece. The trims remove spaces next to each "(".
        /// </summary>
        private IList<string> FindOutJSFormulas(string formulaText)
        {
            List<String> splitFormulasResult = new List<String>();
            if (String.IsNullOrWhiteSpace(formulaText))
            {
                return splitFormulasResult;
            }

            // Uppercasing here means every later step, including the boolean checks, sees
            // uppercase text, even inside quotes.
            formulaText = formulaText.Trim().ToUpper();
            // when need find out js formula
            while (formulaText.Contains("("))
            {
                // find out if contains left bracket
                var idxLeftBracket = formulaText.IndexOf("(");
                var current = formulaText.Substring(0, idxLeftBracket).Trim();
                formulaText = formulaText.Substring(idxLeftBracket + 1).Trim();

                var findOutJSQueryOperand = JSFormulaConfig.GetInstance().FindOutEndFormulaInText(current);

                if (findOutJSQueryOperand == null)
                {
                    for (var i = 0; i < current.Length; ++i)
                    {
                        splitFormulasResult.Add(current[i].ToString());
                    }
                }
                else
                {
                    for (var i = 0; i < current.Length - findOutJSQueryOperand.Name.Length; ++i)
                    {
                        splitFormulasResult.Add(current[i].ToString());
                    }
                    splitFormulasResult.Add(findOutJSQueryOperand.Name);
                }
                splitFormulasResult.Add("(");

            }

            if (!String.IsNullOrWhiteSpace(formulaText))
            {
                for (var i = 0; i < formulaText.Length; ++i)
                {
                    splitFormulasResult.Add(formulaText[i].ToString());
                }
            }

            return splitFormulasResult;
        }
    }
}
