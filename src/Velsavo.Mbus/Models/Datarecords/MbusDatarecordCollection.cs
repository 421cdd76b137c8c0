/*
 * A list of decoded records with type-based lookups. FilterRecords copies out the records of one
 * type, and FindRecord returns the first record of a type whose DIB function field, storage number
 * and subunit all match. TryFindRecord wraps FindRecord and returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using Velsavo.Mbus.Resources;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDatarecordCollection : List<AbstractMbusBaseDatarecord>
    {

        public MbusDatarecordCollection FilterRecords<T>() where T : AbstractMbusBaseDatarecord
        {
            MbusDatarecordCollection result = new MbusDatarecordCollection();

            foreach (var datarecord in this)
            {

                // The is test also matches subclasses of T, so filtering on a base type keeps all
                // of its derived records.
                if (datarecord is T)
                {
                    result.Add(datarecord as T);
                }
            }

            return result;
        }

        public T TryFindRecord<T>(Int32 storageNumber = 0, Int32 subunit = 0) where T : AbstractMbusBaseDatarecord
        {
            try
            {
                return FindRecord<T>(Dib.FunctionFieldType.InstantaneousValue, storageNumber, subunit);
            }
            catch (Exception)
            {
                // Any exception yields null, including one thrown while reading a record's Dib,
                // not only the no-match case.
                return null;
            }
        }

        public T FindRecord<T>(Int32 storageNumber = 0, Int32 subunit = 0) where T : AbstractMbusBaseDatarecord
        {
            return FindRecord<T>(Dib.FunctionFieldType.InstantaneousValue, storageNumber, subunit);
        }


        public T FindRecord<T>(Dib.FunctionFieldType functionField, Int32 storageNumber = 0, Int32 subunit = 0) where T : AbstractMbusBaseDatarecord
        {

            if (Count > 0)
            {
                // Scans in list order, so when there are duplicates the earliest added record
                // wins.
                foreach (var datarecord in this)
                {
                    if (datarecord is T)
                    {
                        T typedRecord = datarecord as T;

                        if (typedRecord.Dib.FunctionField == functionField &&
                            typedRecord.Dib.StorageNumber == storageNumber &&
                            typedRecord.Dib.Subunit == subunit)
                        {
                            return typedRecord;
                        }
                    }
                }
            }

            // Reached when the list is empty or nothing matches. The message text comes from a
            // resource.
            throw new Exception(string.Format(Velsavo.Mbus.Resources.Mbus.MissingRequiredDataRecord));
        }
    }
}
