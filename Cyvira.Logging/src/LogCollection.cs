/*
 * A serializable list of logs; KnownType lets TextFileLog and SinkedLog entries round-trip.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    [KnownType(typeof(TextFileLog))]
    [KnownType(typeof(SinkedLog))]
    [CollectionDataContract]
    public class LogCollection : List<ILog>
    {
    }
}
