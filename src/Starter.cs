using System;
using RethinkDb;
using System.Runtime.Serialization;

namespace DivsCalculator
{
    [DataContract]
    public class Starter
    {
        /// <summary>
        /// This is the id for our database.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public Guid Id;

        /// <summary>
        /// These members are serialized under their own names; Id alone is mapped to "id".
        /// </summary>
        [DataMember]
        public int StarterNum;
        [DataMember]
        public decimal Dividend;
        [DataMember]
        public decimal Investment;
        [DataMember]
        public string HorseName;

        /// <summary>
        /// The database to where our tables exist.
        /// </summary>
        public static IDatabaseQuery Db = Query.Db("test");

        /// <summary>
        /// The query to where this type exists.
        /// </summary>
        public static ITableQuery<Starter> Table = Query.Table<Starter>(Db, "dividends");
    }

}
