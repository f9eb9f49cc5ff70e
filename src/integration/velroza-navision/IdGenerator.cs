/*
 * Adds a number to the rightmost digit of a string and carries to the left, as in a written sum.
 * For example, Next("SO0098", 5) turns 8 into 13, keeps 3 and carries 1 onto the 9, which becomes
 * 0 and carries 1 on, giving "SO0103".
 */
using System;

namespace Selletec.ErpLink.Navision
{
	public class IdGenerator
	{
		public static string Next(string lastValue, int increment)
		{
			if( lastValue == null )
				throw new ArgumentNullException("lastValue");

			// Characters after the rightmost digit stay unchanged. With no digit, or with a carry
			// past the start, the index becomes -1 and the indexer throws, which is reported as
			// the ApplicationException below.
			int lastSymbol = lastValue.Length - 1;
			for( ; lastSymbol >= 0; lastSymbol-- )
			{
				if( char.IsDigit(lastValue[lastSymbol]) )
					break;
			}

			try
			{
				return Next(lastValue, lastSymbol, increment);
			}
			catch( IndexOutOfRangeException )
			{
				throw new ApplicationException(string.Format("Could not generate {0} + {1}", lastValue, increment));
			}
		}

		private static string Next(string value, int currentSymbol, int increment)
		{
			char c = value[currentSymbol];
			// A carry that reaches a letter fails here: "A9" plus 1 throws rather than becoming
			// "B0".
			if( !char.IsDigit(c) )
				throw new ApplicationException(string.Format("Could not increment '{0}'", c));

			int intValue = int.Parse(c.ToString()) + increment;
			string newValue = intValue.ToString();
			string nextValue = value.Substring(0, currentSymbol) +
			                   newValue[newValue.Length - 1] +
			                   value.Substring(currentSymbol + 1);
			if( intValue <= 9 )
				return nextValue;

			return Next(nextValue, currentSymbol - 1, intValue/10);
		}
	}
}
