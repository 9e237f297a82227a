/*
 * Base for regex-driven substitution: a subclass passes in its pattern and decides the replacement
 * for each match.
 */
using System.Text.RegularExpressions;

namespace Delta.Core.Parse
{
	/// <summary>
	/// 任意文字列置換パーサー
	/// </summary>
	public abstract class Parser
	{		
		protected Regex regex;

		public Parser(string regular)
		{
			this.regex = new Regex (regular);
		}

		public virtual string Parse(string text, params object[] args)
		{
			// A fresh counter is made on each call and the lambda increments it once per match, so
			// matches get indices 0, 1, 2 from left to right.
			int index = 0;

			return regex.Replace
				( text,
					( Match match ) => 
					{
						return MatchEvaluator( match, index++, args );
					}
				);
		}

		protected abstract string MatchEvaluator(Match _match, int index, params object[] args);
	}
}
