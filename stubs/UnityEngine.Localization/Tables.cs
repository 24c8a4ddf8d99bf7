// Stand-in for Unity Localization (UnityEngine.Localization.Tables): the references to a table and to an
// entry of it, made from a table name and a key as the callers pass them (implicit from string).
namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string theTableCollectionName)
        {
            TableReference aReference = new TableReference();
            aReference.TableCollectionName = theTableCollectionName;
            return aReference;
        }

        public static implicit operator string(TableReference theReference)
        {
            return theReference.TableCollectionName;
        }

        public override string ToString()
        {
            return "TableReference(" + TableCollectionName + ")";
        }
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string theKey)
        {
            TableEntryReference aReference = new TableEntryReference();
            aReference.Key = theKey;
            return aReference;
        }

        public static implicit operator string(TableEntryReference theReference)
        {
            return theReference.Key;
        }

        public override string ToString()
        {
            return "TableEntryReference(" + Key + ")";
        }
    }
}
