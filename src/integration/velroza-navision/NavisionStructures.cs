using System;

namespace Selletec.ErpLink.Navision
{
	public class PrimaryKeyInfo
	{
		private NavisionField[] _fileds;
		public NavisionField[] Fileds
		{
			get { return _fileds; }
		}

		private object[] _values;
		public object[] Values
		{
			get { return _values; }
		}

		public PrimaryKeyInfo(NavisionField[] fileds, object[] values)
		{
			if( fileds == null || fileds.Length == 0 )
				throw new ArgumentException("is null or empty", "fileds");

			if( values == null || values.Length == 0 )
				throw new ArgumentException("is null or empty", "values");

			if( fileds.Length != values.Length )
				throw new ArgumentException("Length of argument 'fields' must be equals to length of argument 'length'");

			_fileds = fileds;
			_values = values;
		}
	}

	public struct NavisionField
	{
		private readonly string _name;

		public string Name
		{
			get { return _name; }
		}

		private readonly int _number;

		public int Number
		{
			get { return _number; }
		}

		private readonly int _typeCode;

		public int TypeCode
		{
			get { return _typeCode; }
		}

		public NavisionField(string name, int number, int typeCode)
		{
			_name = name;
			_number = number;
			_typeCode = typeCode;
		}
	}
}
