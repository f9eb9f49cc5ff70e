/*
 * Turns a filter string into field/value conditions. Parse replaces each literal four-character
 * sequence \|\| with a newline, then reads every "Field=Value" line, trimming spaces around the
 * value. For example, "Code=A\|\|Name= B " yields (Code, A) and (Name, B).
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Selletec.ErpLink.Navision
{
	public class Filter
	{
		private static readonly Regex _conditionRegex = new Regex(@"^(?<Field>[^=]+)=\s*(?<Value>.*?)\s*$", RegexOptions.Multiline);

		public List<FilterCondition> Conditions
		{
			get;
			private set;
		}

		public Filter()
		{
			Conditions = new List<FilterCondition>();
		}

		public static Filter Parse(string str)
		{
			Filter filter = new Filter();

			// Null or empty input gives an empty filter rather than null, so IsNullOrEmpty treats
			// both cases alike.
			if( string.IsNullOrEmpty(str) )
				return filter;

			MatchCollection matches = _conditionRegex.Matches(str.Replace(@"\|\|", "\n"));

			foreach( Match match in matches )
			{
				// An empty Value group makes the FilterCondition constructor throw
				// ArgumentNullException, and that fails the whole parse.
				filter.Conditions.Add(new FilterCondition(
					match.Groups["Field"].Value,
					match.Groups["Value"].Value
				));
			}
			return filter;
		}

		public static bool IsNullOrEmpty(Filter filter)
		{
			return filter == null || filter.Conditions.Count == 0;
		}
	}

	public class FilterCondition
	{
		public string Field
		{
			get;
			private set;
		}

		public string Value
		{
			get;
			private set;
		}

		public FilterCondition(string field, string value)
		{
			if( string.IsNullOrEmpty(field) )
				throw new ArgumentNullException("field");

			if( string.IsNullOrEmpty(value) )
				throw new ArgumentNullException("value");

			Field = field;
			Value = value;
		}
	}

}
