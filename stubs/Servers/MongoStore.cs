// Stand-in for the game's MongoDB server: the in-memory storage (databases → collections of BsonDocuments),
// with MongoDB's filter and update semantics for the operators the game's queries use.
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace Servers
{
    public class MongoStore
    {
        private readonly Dictionary<string, DocumentCollection> _collections = new Dictionary<string, DocumentCollection>();

        public DocumentCollection Get(string database, string collection)
        {
            lock (_collections)
            {
                string key = database + "." + collection;
                if (!_collections.TryGetValue(key, out var c))
                {
                    c = new DocumentCollection(key);
                    _collections[key] = c;
                }
                return c;
            }
        }
    }

    /// <summary>One collection: a thread-safe list of documents. Results are copies.</summary>
    public class DocumentCollection
    {
        private readonly List<BsonDocument> _docs = new List<BsonDocument>();

        public DocumentCollection(string ns) { Namespace = ns; }

        public string Namespace { get; }

        /// <summary>Raised after every insert, update or delete that changed something.</summary>
        public event Action Changed;

        public List<BsonDocument> Find(BsonDocument filter, int limit = 0)
        {
            lock (_docs)
            {
                var found = _docs.Where(d => BsonQuery.Matches(d, filter ?? new BsonDocument()));
                if (limit > 0) found = found.Take(limit);
                return found.Select(d => d.DeepClone().AsBsonDocument).ToList();
            }
        }

        public List<BsonDocument> All() => Find(null);

        /// <summary>Inserts one document, giving it an ObjectId _id if it has none. Throws on a duplicate _id.</summary>
        public void Insert(BsonDocument doc)
        {
            doc = doc.DeepClone().AsBsonDocument;
            if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            lock (_docs)
            {
                // _id is the only unique key checked. The store has no other indexes, so unique
                // indexes a real database holds are not enforced.
                if (_docs.Any(d => BsonQuery.Compare(d["_id"], doc["_id"]) == 0))
                    throw new MongoError(11000, "E11000 duplicate key error collection: " + Namespace + " index: _id_ dup key: { _id: " + doc["_id"] + " }");
                _docs.Add(doc);
            }
            Changed?.Invoke();
        }

        /// <summary>Applies an update ($set/$unset/$inc or a replacement). Returns (matched, modified, upserted _id or null).</summary>
        public (int matched, int modified, BsonValue upsertedId) Update(BsonDocument filter, BsonDocument update, bool multi, bool upsert)
        {
            int matched = 0, modified = 0;
            BsonValue upsertedId = null;
            lock (_docs)
            {
                for (int i = 0; i < _docs.Count; i++)
                {
                    if (!BsonQuery.Matches(_docs[i], filter)) continue;
                    matched++;
                    var updated = BsonQuery.ApplyUpdate(_docs[i], update);
                    if (!updated.Equals(_docs[i])) { _docs[i] = updated; modified++; }
                    if (!multi) break;
                }
                if (matched == 0 && upsert)
                {
                    var seed = new BsonDocument();
                    foreach (var e in filter)
                        if (!e.Name.StartsWith("$") && !(e.Value is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith("$")))
                            BsonQuery.SetPath(seed, e.Name, e.Value);
                    var doc = BsonQuery.ApplyUpdate(seed, update);
                    if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", seed.GetValue("_id", ObjectId.GenerateNewId())));
                    _docs.Add(doc);
                    upsertedId = doc["_id"];
                }
            }
            if (modified > 0 || upsertedId != null) Changed?.Invoke();
            return (matched, modified, upsertedId);
        }

        /// <summary>Deletes the matching documents (only the first when limit is 1). Returns how many.</summary>
        public int Delete(BsonDocument filter, int limit)
        {
            int n = 0;
            lock (_docs)
            {
                for (int i = 0; i < _docs.Count; i++)
                {
                    if (!BsonQuery.Matches(_docs[i], filter)) continue;
                    _docs.RemoveAt(i--);
                    n++;
                    if (limit == 1) break;
                }
            }
            if (n > 0) Changed?.Invoke();
            return n;
        }

        /// <summary>Replaces the contents with the documents of a JSON array file (extended JSON), if it exists.</summary>
        public void LoadJson(string path)
        {
            if (!File.Exists(path)) return;
            var array = BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(path));
            lock (_docs)
            {
                _docs.Clear();
                foreach (var v in array)
                {
                    var doc = v.AsBsonDocument;
                    if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    _docs.Add(doc);
                }
            }
        }

        /// <summary>Writes the contents as a JSON array file (relaxed extended JSON, readable by LoadJson).</summary>
        public void SaveJson(string path)
        {
            string json;
            lock (_docs)
                json = new BsonArray(_docs).ToJson(new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson, Indent = true });
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            lock (this)
                File.WriteAllText(path, json);
        }
    }

    public class MongoError : Exception
    {
        public MongoError(int code, string message) : base(message) { Code = code; }
        public int Code { get; }
    }

    /// <summary>MongoDB's matching and update rules, evaluated on BsonDocuments.</summary>
    public static class BsonQuery
    {
        public static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (var e in filter)
            {
                switch (e.Name)
                {
                    case "$and":
                        if (!e.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument))) return false;
                        break;
                    case "$or":
                        if (!e.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument))) return false;
                        break;
                    default:
                        // $nor, $expr, $text and $where end in this error here, while MongoDB
                        // evaluates them.
                        if (e.Name.StartsWith("$")) throw new MongoError(2, "unknown top level operator: " + e.Name);
                        if (!MatchesField(GetPath(doc, e.Name), e.Value)) return false;
                        break;
                }
            }
            return true;
        }

        private static bool MatchesField(BsonValue value, BsonValue condition)
        {
            if (condition is BsonDocument ops && ops.ElementCount > 0 && ops.GetElement(0).Name.StartsWith("$"))
            {
                foreach (var op in ops)
                {
                    bool ok = op.Name switch
                    {
                        "$eq" => EqualsOrContains(value, op.Value),
                        "$ne" => !EqualsOrContains(value, op.Value),
                        "$gt" => CompareAny(value, op.Value, c => c > 0),
                        "$gte" => CompareAny(value, op.Value, c => c >= 0),
                        "$lt" => CompareAny(value, op.Value, c => c < 0),
                        "$lte" => CompareAny(value, op.Value, c => c <= 0),
                        "$in" => op.Value.AsBsonArray.Any(v => EqualsOrContains(value, v)),
                        "$nin" => !op.Value.AsBsonArray.Any(v => EqualsOrContains(value, v)),
                        "$exists" => (value != null) == op.Value.ToBoolean(),
                        _ => throw new MongoError(2, "unknown operator: " + op.Name),
                    };
                    if (!ok) return false;
                }
                return true;
            }
            return EqualsOrContains(value, condition);
        }

        // Equality as MongoDB applies it: a missing field equals null, and an array matches if an element does.
        private static bool EqualsOrContains(BsonValue value, BsonValue wanted)
        {
            if (value == null) return wanted.IsBsonNull;
            if (Compare(value, wanted) == 0) return true;
            return value is BsonArray a && !(wanted is BsonArray) && a.Any(v => Compare(v, wanted) == 0);
        }

        private static bool CompareAny(BsonValue value, BsonValue bound, Func<int, bool> test)
        {
            if (value == null) return false;
            if (value is BsonArray a && !(bound is BsonArray)) return a.Any(v => CompareAny(v, bound, test));
            int? c = CompareOrNull(value, bound);
            return c.HasValue && test(c.Value);
        }

        /// <summary>0 when equal; values of different kinds never compare equal.</summary>
        public static int Compare(BsonValue a, BsonValue b) => CompareOrNull(a, b) ?? 1;

        private static int? CompareOrNull(BsonValue a, BsonValue b)
        {
            // Numbers are compared as doubles, so different Int64 values above 2^53 can compare
            // equal; MongoDB compares mixed numeric types exactly.
            if (a.IsNumeric && b.IsNumeric) return a.ToDouble().CompareTo(b.ToDouble());
            if (a.BsonType != b.BsonType) return null;
            if (a is BsonDocument || a is BsonArray) return a.Equals(b) ? 0 : null;
            return a.CompareTo(b);
        }

        /// <summary>The value at a dotted path, or null (C#) when it is missing.</summary>
        public static BsonValue GetPath(BsonDocument doc, string path)
        {
            BsonValue current = doc;
            foreach (var part in path.Split('.'))
            {
                if (current is BsonDocument d && d.TryGetValue(part, out var next)) current = next;
                else if (current is BsonArray a && int.TryParse(part, out int i) && i >= 0 && i < a.Count) current = a[i];
                else return null;
            }
            return current;
        }

        public static void SetPath(BsonDocument doc, string path, BsonValue value)
        {
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                // A non-document step, arrays included, is replaced by a new document here;
                // MongoDB refuses to create a field inside a scalar and sets array elements by
                // index.
                if (!(doc.GetValue(parts[i], null) is BsonDocument child))
                {
                    child = new BsonDocument();
                    doc[parts[i]] = child;
                }
                doc = child;
            }
            doc[parts[^1]] = value;
        }

        private static void UnsetPath(BsonDocument doc, string path)
        {
            int dot = path.LastIndexOf('.');
            var parent = dot < 0 ? doc : GetPath(doc, path.Substring(0, dot)) as BsonDocument;
            parent?.Remove(path.Substring(dot + 1));
        }

        /// <summary>A new document: the update applied to a copy of doc ($set, $unset, $inc, or a replacement that keeps _id).</summary>
        public static BsonDocument ApplyUpdate(BsonDocument doc, BsonDocument update)
        {
            if (update.ElementCount == 0 || !update.GetElement(0).Name.StartsWith("$"))
            {
                var replacement = update.DeepClone().AsBsonDocument;
                if (doc.Contains("_id"))
                {
                    if (replacement.Contains("_id") && Compare(replacement["_id"], doc["_id"]) != 0)
                        throw new MongoError(66, "Performing an update on the path '_id' would modify the immutable field '_id'");
                    replacement.Remove("_id");
                    replacement.InsertAt(0, new BsonElement("_id", doc["_id"]));
                }
                return replacement;
            }
            // Operator updates do not guard _id: $set or $unset on _id changes it here, while
            // MongoDB rejects that.
            var result = doc.DeepClone().AsBsonDocument;
            foreach (var op in update)
            {
                foreach (var field in op.Value.AsBsonDocument)
                {
                    switch (op.Name)
                    {
                        case "$set":
                            SetPath(result, field.Name, field.Value);
                            break;
                        case "$unset":
                            UnsetPath(result, field.Name);
                            break;
                        case "$inc":
                            var old = GetPath(result, field.Name) ?? new BsonInt32(0);
                            if (!old.IsNumeric || !field.Value.IsNumeric)
                                throw new MongoError(14, "Cannot apply $inc to a value of non-numeric type");
                            SetPath(result, field.Name, Add(old, field.Value));
                            break;
                        default:
                            // $push, $pull, $addToSet, $setOnInsert, $min, $max, $rename and other
                            // modifiers throw here, while MongoDB applies them.
                            throw new MongoError(9, "Unknown modifier: " + op.Name);
                    }
                }
            }
            return result;
        }

        private static BsonValue Add(BsonValue a, BsonValue b)
        {
            if (a.IsDouble || b.IsDouble) return new BsonDouble(a.ToDouble() + b.ToDouble());
            if (a.IsInt64 || b.IsInt64) return new BsonInt64(a.ToInt64() + b.ToInt64());
            // A Decimal128 operand reaches AsInt32 and throws InvalidCastException, failing the
            // whole command; MongoDB adds it as a decimal.
            long sum = (long)a.AsInt32 + b.AsInt32;
            return sum >= int.MinValue && sum <= int.MaxValue ? new BsonInt32((int)sum) : new BsonInt64(sum);
        }
    }
}
