/*
 * Defines, as an abstract class, the Navision connection operations the helper needs, and
 * implements them over the CFront .NET client. Create returns the CFront-based provider. That
 * provider turns settings strings into driver and network enums and opens the server, database and
 * company in that order. It passes table, field, record, filter and transaction calls to the
 * client mostly one to one. Values cross this boundary as text: SetFieldData turns a value's
 * ToString into typed bytes, and GetFieldData turns stored values back into strings through
 * FieldTypeConverter.
 */
using System;
using Microsoft.Navision.CFront;

namespace Selletec.ErpLink.Navision
{	
    public abstract class NavisionProvider
    {
        /// <summary>
        /// Set once in the constructor; derived classes can read it but not replace it.
        /// </summary>
        protected NavisionConnectionSettings Settings { get; private set; }
        
        public static NavisionProvider Create(NavisionConnectionSettings settings)
        {
            // Every caller gets the CFront implementation, whatever the settings say.
            return new NavisionDotNetProvider(settings);
        }

        protected NavisionProvider(NavisionConnectionSettings settings)
        {
            Settings = settings;
        }

        public abstract void AllowRecordNotFound();
        public abstract void Open();
        public abstract void Close();
        public abstract void BeginWriteTransaction();
        public abstract void AbortWriteTransaction();
        public abstract void EndWriteTransaction();

        public abstract int OpenTable(int tableNo);
        public abstract void CloseTable(int tableHandle);
        public abstract int NextTable(int tableNo);
        public abstract string TableName(int tableHandle);
        public abstract int[] GetCurrentKey(int tableHandle);
        public abstract void CalcFields(int tableHandle, int recordHandle, int[] fieldNoArray);
        public abstract void CalcSums(int tableHandle, int recordHandle, int[] fieldNoArray);

        public abstract int NextField(int tableHandle, int fieldNo);
        public abstract string FieldName(int tableHandle, int fieldNo);
        public abstract int FieldType(int tableHandle, int fieldNo);
        public abstract void SetFieldData(int tableHandle, int recordHandle, NavisionField field, object value);
        public abstract object GetFieldData(int tableHandle, int recordHandle, int fieldNo);        

        public abstract int AllocRecord(int tableHandle);
        public abstract bool FindRecord(int tableHandle, int recordHandle, string searchMethod);
        public abstract void FreeRecord(int recordHandle);
        public abstract void InitRecord(int tableHandle, int recordHandle);
        public abstract bool InsertRecord(int tableHandle, int recordHandle);
        public abstract bool ModifyRecord(int tableHandle, int recordHandle);

        public abstract void SetFilter(int tableHandle, NavisionField field, string value);
        public abstract int RecCount(int tableHandle);
    }

    public class NavisionDotNetProvider : NavisionProvider
    {
        private readonly CFrontDotNet _service;

        public NavisionDotNetProvider(NavisionConnectionSettings settings)
            : base(settings)
        {
            // DriverType is a static property of CFrontDotNet, so setting it here affects all
            // instances; it is set before the client is created. Enum.Parse throws when the
            // configured text names no driver type.
            CFrontDotNet.DriverType = (NavisionDriverType) Enum.Parse(typeof (NavisionDriverType), Settings.DriverType);
            _service = new CFrontDotNet();
        }

        public override void AllowRecordNotFound()
        {
            _service.Allow(NavisionAllowedError.RecordNotFound);
        }

        public override void Open()
        {
            // The network type is parsed on each Open, so a bad setting shows up when connecting
            // rather than when the provider is constructed.
            var netType = (NavisionNetType) Enum.Parse(typeof (NavisionNetType), Settings.NetType);
            _service.ConnectServerAndOpenDatabase(
                Settings.ServerName,
                netType,
                Settings.DatabaseName,
                Settings.CacheSize,
                Settings.UseCommitCache,
                Settings.UseWindowsAuthentication,
                Settings.User,
                Settings.Password);
            try
            {
                _service.OpenCompany(Settings.CompanyName);
            }
            catch
            {
                _service.CloseDatabase();
                throw;
            }
        }

        public override void Close()
        {
            // Closes in the reverse order of Open, company before database.
            _service.CloseCompany();
            _service.CloseDatabase();
        }

        public override int OpenTable(int tableNo)
        {
            return _service.OpenTable(tableNo);
        }

        public override void CloseTable(int tableHandle)
        {
            _service.CloseTable(tableHandle);
        }

        public override int NextTable(int tableNo)
        {
            return _service.NextTable(tableNo);
        }

        public override string TableName(int tableHandle)
        {
            return _service.TableName(tableHandle);
        }

        public override int[] GetCurrentKey(int tableHandle)
        {
            return _service.GetCurrentKey(tableHandle);
        }

        public override int NextField(int tableHandle, int fieldNo)
        {
            return _service.NextField(tableHandle, fieldNo);
        }

        public override string FieldName(int tableHandle, int fieldNo)
        {
            return _service.FieldName(tableHandle, fieldNo);
        }

        public override int FieldType(int tableHandle, int fieldNo)
        {
            // The client's field type enum is passed on as an int. SetFieldData casts TypeCode
            // back to that enum, which depends on TypeCode holding a value produced here.
            return (int)_service.FieldType(tableHandle, fieldNo);
        }

        public override void SetFieldData(int tableHandle, int recordHandle, NavisionField field, object value)
        {
            var navisionFieldType = (NavisionFieldType)field.TypeCode;
            // The value's ToString is parsed by field type. A null value therefore throws
            // NullReferenceException here, and an unsupported type sends an empty byte array.
            _service.SetFieldData(tableHandle, recordHandle, field.Number, navisionFieldType,
                FieldTypeConverter.GetBytesByType(navisionFieldType, value.ToString()));
        }

        public override void CalcFields(int tableHandle, int recordHandle, int[] fieldNoArray)
        {
            _service.CalcFields(tableHandle, recordHandle, fieldNoArray);
        }

        public override void CalcSums(int tableHandle, int recordHandle, int[] fieldNoArray)
        {
            _service.CalcSums(tableHandle, recordHandle, fieldNoArray);
        }

        public override object GetFieldData(int tableHandle, int recordHandle, int fieldNo)
        {
            // Every stored value comes back as a string, and an unsupported type comes back as an
            // empty one. Callers parse numbers out of this text.
            return FieldTypeConverter.ToString(_service.GetFieldData(tableHandle, recordHandle, fieldNo));
        }

        public override int AllocRecord(int tableHandle)
        {
            return _service.AllocRecord(tableHandle);
        }

        public override bool FindRecord(int tableHandle, int recordHandle, string searchMethod)
        {
            return _service.FindRecord(tableHandle, recordHandle, searchMethod);
        }

        public override void FreeRecord(int recordHandle)
        {
            _service.FreeRecord(recordHandle);
        }

        public override void InitRecord(int tableHandle, int recordHandle)
        {
            _service.InitRecord(tableHandle, recordHandle);
        }

        public override void BeginWriteTransaction()
        {
            _service.BeginWriteTransaction();
        }

        public override bool InsertRecord(int tableHandle, int recordHandle)
        {
            return _service.InsertRecord(tableHandle, recordHandle);
        }

        public override bool ModifyRecord(int tableHandle, int recordHandle)
        {
            return _service.ModifyRecord(tableHandle, recordHandle);
        }

        public override void AbortWriteTransaction()
        {
            _service.AbortWriteTransaction();
        }

        public override void EndWriteTransaction()
        {
            _service.EndWriteTransaction();
        }

        public override void SetFilter(int tableHandle, NavisionField field, string value)
        {
            _service.SetFilter(tableHandle, field.Number, value);
        }

        public override int RecCount(int tableHandle)
        {
            // RecCount maps onto the client's RecordCount.
            return _service.RecordCount(tableHandle);
        }
    }    
}
