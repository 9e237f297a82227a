/*
 * Placeholder filler that replaces each literal [%s] with the next argument, in order.
 */
using System.Text.RegularExpressions;

namespace Delta.Core.Parse
{
	public class LanguageParser : Parser
	{
       const string REGEX_PATTERN = @"\[(%s)\]";

		public LanguageParser() : base( REGEX_PATTERN )
		{
		}

		protected override string MatchEvaluator(Match _match, int index, params object[] args)
		{
            // With the single argument "A", the text "[%s] and [%s]" becomes "A and [%s]", because
            // placeholders without a matching argument stay as they are.
            if(_match.Groups[1].Value == "%s" && index < args.Length)
           {
                return string.Format("{0}", args[index].ToString());
           }
           
            return _match.Value;
		}
	}
}
