/*
 * Describes Navision table fields and primary keys. PrimaryKeyInfo pairs key fields with their
 * values by position and keeps the arrays it is given, so later changes by the caller show
 * through. NavisionField is an immutable set of name, number and type code.
 */
using System;

namespace Selletec.ErpLink.Navision
{
	public class PrimaryKeyInfo
	{
		private NavisionField[] _fields;
		public NavisionField[] Fields
		{
			get { return _fields; }
		}

		private object[] _values;
		public object[] Values
		{
			get { return _values; }
		}

		public PrimaryKeyInfo(NavisionField[] fields, object[] values)
		{
			// Null, empty or unequal-length arrays are rejected; for example, two fields need
			// exactly two values in the same order.
			if( fields == null || fields.Length == 0 )
				throw new ArgumentException("is null or empty", "fields");

			if( values == null || values.Length == 0 )
				throw new ArgumentException("is null or empty", "values");

			if( fields.Length != values.Length )
				throw new ArgumentException("Length of argument 'fields' must be equals to length of argument 'length'");

			_fields = fields;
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
