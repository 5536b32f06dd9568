// Stand-in for the game's MongoDB server: speaks the wire protocol that MongoDB.Driver 3.14 uses
// (OP_QUERY handshake answered with OP_REPLY, then OP_MSG commands) over loopback TCP, on a MongoStore.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Servers
{
    public class MongoServer : IDisposable
    {
        public const string GameDatabase = "jdexe";
        public const string UsersCollection = "Users";

        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        private const int MaxWireVersion = 21;

        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();
        private readonly ConcurrentDictionary<long, (string ns, Queue<BsonDocument> docs)> _cursors = new ConcurrentDictionary<long, (string, Queue<BsonDocument>)>();
        private int _connectionIds, _requestIds;
        private long _cursorIds;

        public MongoServer(int port = 0, MongoStore store = null)
        {
            Store = store ?? new MongoStore();
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public MongoStore Store { get; }

        /// <summary>The game's users: collection "Users" of database "jdexe".</summary>
        public DocumentCollection Users => Store.Get(GameDatabase, UsersCollection);

        /// <summary>The port listened on (the chosen one when constructed with 0), known after Start.</summary>
        public int Port { get; private set; }

        public string ConnectionString => "mongodb://127.0.0.1:" + Port;

        public MongoServer Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptLoopAsync();
            return this;
        }

        public void Dispose()
        {
            _listener.Stop();
            foreach (var client in _clients.Keys) client.Dispose();
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            _clients[client] = true;
            int connectionId = Interlocked.Increment(ref _connectionIds);
            try
            {
                var stream = client.GetStream();
                var header = new byte[16];
                while (await ReadExactAsync(stream, header))
                {
                    int length = BitConverter.ToInt32(header, 0);
                    int requestId = BitConverter.ToInt32(header, 4);
                    int opCode = BitConverter.ToInt32(header, 12);
                    var body = new byte[length - 16];
                    if (!await ReadExactAsync(stream, body)) break;
                    byte[] reply;
                    if (opCode == OpMsg) reply = HandleMsg(body, requestId, connectionId);
                    else if (opCode == OpQuery) reply = HandleQuery(body, requestId, connectionId);
                    else break; // OP_COMPRESSED and the removed legacy opcodes are not offered
                    if (reply != null) await stream.WriteAsync(reply);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            finally
            {
                _clients.TryRemove(client, out _);
                client.Dispose();
            }
        }

        private static async Task<bool> ReadExactAsync(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(read));
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        // OP_QUERY: only commands on "<db>.$cmd" (the driver's first handshake); answered with OP_REPLY.
        private byte[] HandleQuery(byte[] body, int requestId, int connectionId)
        {
            int pos = 4;
            string fullName = ReadCString(body, ref pos);
            pos += 8; // numberToSkip, numberToReturn
            var query = ReadDocument(body, ref pos);
            if (query.Contains("$query")) query = query["$query"].AsBsonDocument;
            var result = fullName.EndsWith(".$cmd")
                ? Execute(query, fullName.Substring(0, fullName.Length - 5), connectionId)
                : new BsonDocument { { "ok", 0.0 }, { "errmsg", "legacy queries are not supported" }, { "code", 352 } };
            var payload = new MemoryStream();
            var w = new BinaryWriter(payload);
            w.Write(0);      // responseFlags
            w.Write(0L);     // cursorID
            w.Write(0);      // startingFrom
            w.Write(1);      // numberReturned
            w.Write(result.ToBson());
            return Frame(requestId, OpReply, payload.ToArray());
        }

        // OP_MSG: a kind-0 body plus kind-1 document sequences, which become arrays of the command.
        private byte[] HandleMsg(byte[] body, int requestId, int connectionId)
        {
            uint flags = BitConverter.ToUInt32(body, 0);
            int end = body.Length - ((flags & 1) != 0 ? 4 : 0);
            int pos = 4;
            BsonDocument command = null;
            var sequences = new List<(string name, BsonArray docs)>();
            while (pos < end)
            {
                byte kind = body[pos++];
                if (kind == 0)
                {
                    command = ReadDocument(body, ref pos);
                    continue;
                }
                int sectionEnd = pos + BitConverter.ToInt32(body, pos);
                pos += 4;
                string name = ReadCString(body, ref pos);
                var docs = new BsonArray();
                while (pos < sectionEnd) docs.Add(ReadDocument(body, ref pos));
                sequences.Add((name, docs));
            }
            foreach (var (name, docs) in sequences) command[name] = docs;
            var result = Execute(command, command.GetValue("$db", "admin").AsString, connectionId);
            if ((flags & 2) != 0) return null; // moreToCome: the client wants no reply
            var payload = new MemoryStream();
            payload.Write(new byte[5]); // flagBits 0, section kind 0
            payload.Write(result.ToBson());
            return Frame(requestId, OpMsg, payload.ToArray());
        }

        private byte[] Frame(int responseTo, int opCode, byte[] payload)
        {
            var frame = new byte[16 + payload.Length];
            BitConverter.GetBytes(frame.Length).CopyTo(frame, 0);
            BitConverter.GetBytes(Interlocked.Increment(ref _requestIds)).CopyTo(frame, 4);
            BitConverter.GetBytes(responseTo).CopyTo(frame, 8);
            BitConverter.GetBytes(opCode).CopyTo(frame, 12);
            payload.CopyTo(frame, 16);
            return frame;
        }

        private static string ReadCString(byte[] data, ref int pos)
        {
            int start = pos;
            while (data[pos] != 0) pos++;
            return System.Text.Encoding.UTF8.GetString(data, start, pos++ - start);
        }

        private static BsonDocument ReadDocument(byte[] data, ref int pos)
        {
            int length = BitConverter.ToInt32(data, pos);
            var doc = BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(data, pos, length));
            pos += length;
            return doc;
        }

        // ── Commands ────────────────────────────────────────────────────────────

        private BsonDocument Execute(BsonDocument cmd, string db, int connectionId)
        {
            string name = cmd.ElementCount > 0 ? cmd.GetElement(0).Name : "";
            try
            {
                switch (name)
                {
                    case "hello":
                    case "isMaster":
                    case "ismaster":
                        return Hello(connectionId);
                    case "buildInfo":
                    case "buildinfo":
                        // A fixed reply: it always reports version 7.0.0, whereas a real server
                        // reports its own build.
                        return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "ok", 1.0 } };
                    case "ping":
                    case "endSessions":
                        return Ok();
                    case "find": return Find(cmd, db);
                    case "getMore": return GetMore(cmd);
                    case "killCursors": return KillCursors(cmd);
                    case "insert": return Insert(cmd, db);
                    case "update": return Update(cmd, db);
                    case "delete": return Delete(cmd, db);
                    // Any command not in this switch, such as aggregate, count, distinct or
                    // createIndexes, gets CommandNotFound here, where a real MongoDB server runs
                    // it.
                    default:
                        return Error(59, "no such command: '" + name + "'", "CommandNotFound");
                }
            }
            catch (MongoError e)
            {
                return Error(e.Code, e.Message, null);
            }
            catch (Exception e) when (e is InvalidCastException || e is KeyNotFoundException || e is FormatException)
            {
                return Error(14, "bad command " + name + ": " + e.Message, "TypeMismatch");
            }
        }

        private static BsonDocument Ok() => new BsonDocument("ok", 1.0);

        private static BsonDocument Error(int code, string message, string codeName)
        {
            var doc = new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };
            if (codeName != null) doc["codeName"] = codeName;
            return doc;
        }

        /// <summary>
        /// A fixed reply: the server always presents itself as a standalone writable primary,
        /// whereas a real server reports its actual role.
        /// </summary>
        private static BsonDocument Hello(int connectionId) => new BsonDocument
        {
            { "helloOk", true },
            { "ismaster", true },
            { "isWritablePrimary", true },
            { "maxBsonObjectSize", 16 * 1024 * 1024 },
            { "maxMessageSizeBytes", 48000000 },
            { "maxWriteBatchSize", 100000 },
            { "localTime", DateTime.UtcNow },
            { "logicalSessionTimeoutMinutes", 30 },
            { "connectionId", connectionId },
            { "minWireVersion", 0 },
            { "maxWireVersion", MaxWireVersion },
            { "readOnly", false },
            { "ok", 1.0 },
        };

        private BsonDocument Find(BsonDocument cmd, string db)
        {
            string collection = cmd["find"].AsString;
            int limit = cmd.GetValue("limit", 0).ToInt32();
            bool singleBatch = cmd.GetValue("singleBatch", false).ToBoolean();
            if (limit < 0)
            {
                limit = -limit;
                singleBatch = true;
            }
            // Only filter, limit, singleBatch and batchSize are used. Sort, projection, skip and
            // hint are ignored, so documents come back whole and in stored order, unlike MongoDB,
            // which applies them.
            var docs = Store.Get(db, collection).Find(cmd.GetValue("filter", new BsonDocument()).AsBsonDocument, limit);
            return CursorReply(db + "." + collection, new Queue<BsonDocument>(docs), cmd.GetValue("batchSize", 0).ToInt32(), singleBatch, 0, "firstBatch");
        }

        private BsonDocument GetMore(BsonDocument cmd)
        {
            // The command's collection field is not checked against the cursor's namespace, which
            // a real server requires to match.
            long id = cmd["getMore"].ToInt64();
            if (!_cursors.TryRemove(id, out var cursor))
                return Error(43, "cursor id " + id + " not found", "CursorNotFound");
            return CursorReply(cursor.ns, cursor.docs, cmd.GetValue("batchSize", 0).ToInt32(), false, id, "nextBatch");
        }

        // Hands out one batch (all when batchSize is 0); the rest stays behind a cursor id for getMore.
        private BsonDocument CursorReply(string ns, Queue<BsonDocument> docs, int batchSize, bool singleBatch, long id, string batchName)
        {
            var batch = new BsonArray();
            while (docs.Count > 0 && (batchSize <= 0 || batch.Count < batchSize)) batch.Add(docs.Dequeue());
            if (docs.Count == 0 || singleBatch) id = 0;
            else
            {
                if (id == 0) id = Interlocked.Increment(ref _cursorIds);
                // Open cursors stay in this map until drained or killed. They never time out and
                // are not tied to a session or connection, unlike MongoDB, which drops idle
                // cursors.
                _cursors[id] = (ns, docs);
            }
            return new BsonDocument { { "cursor", new BsonDocument { { batchName, batch }, { "id", id }, { "ns", ns } } }, { "ok", 1.0 } };
        }

        private BsonDocument KillCursors(BsonDocument cmd)
        {
            var killed = new BsonArray();
            var notFound = new BsonArray();
            foreach (var id in cmd["cursors"].AsBsonArray)
                (_cursors.TryRemove(id.ToInt64(), out _) ? killed : notFound).Add(id);
            return new BsonDocument
            {
                { "cursorsKilled", killed }, { "cursorsNotFound", notFound },
                { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() }, { "ok", 1.0 },
            };
        }

        // Runs each statement of a write command, collecting writeErrors; an ordered command stops at the first.
        private static BsonDocument RunWrites(BsonDocument cmd, string arrayName, Action<BsonDocument, int> statement)
        {
            var errors = new BsonArray();
            bool ordered = cmd.GetValue("ordered", true).ToBoolean();
            var statements = cmd[arrayName].AsBsonArray;
            for (int i = 0; i < statements.Count; i++)
            {
                // Write concern and other command options are ignored, and no writeConcernError is
                // ever reported.
                try { statement(statements[i].AsBsonDocument, i); }
                catch (MongoError e)
                {
                    errors.Add(new BsonDocument { { "index", i }, { "code", e.Code }, { "errmsg", e.Message } });
                    if (ordered) break;
                }
            }
            var reply = Ok();
            if (errors.Count > 0) reply["writeErrors"] = errors;
            return reply;
        }

        private BsonDocument Insert(BsonDocument cmd, string db)
        {
            var collection = Store.Get(db, cmd["insert"].AsString);
            int n = 0;
            var reply = RunWrites(cmd, "documents", (doc, i) => { collection.Insert(doc); n++; });
            reply.InsertAt(0, new BsonElement("n", n));
            return reply;
        }

        private BsonDocument Update(BsonDocument cmd, string db)
        {
            var collection = Store.Get(db, cmd["update"].AsString);
            int n = 0, modified = 0;
            var upserted = new BsonArray();
            var reply = RunWrites(cmd, "updates", (u, i) =>
            {
                // MongoDB accepts an aggregation pipeline here; this stub rejects it.
                if (!(u["u"] is BsonDocument update)) throw new MongoError(9, "pipeline updates are not supported");
                // The arrayFilters, collation and hint of each statement are ignored, unlike
                // MongoDB.
                var (matched, changed, upsertedId) = collection.Update(u["q"].AsBsonDocument, update,
                    u.GetValue("multi", false).ToBoolean(), u.GetValue("upsert", false).ToBoolean());
                n += matched;
                modified += changed;
                if (upsertedId != null)
                {
                    n++;
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", upsertedId } });
                }
            });
            reply.InsertAt(0, new BsonElement("n", n));
            reply.InsertAt(1, new BsonElement("nModified", modified));
            if (upserted.Count > 0) reply.InsertAt(2, new BsonElement("upserted", upserted));
            return reply;
        }

        private BsonDocument Delete(BsonDocument cmd, string db)
        {
            var collection = Store.Get(db, cmd["delete"].AsString);
            int n = 0;
            var reply = RunWrites(cmd, "deletes", (d, i) => n += collection.Delete(d["q"].AsBsonDocument, d.GetValue("limit", 0).ToInt32()));
            reply.InsertAt(0, new BsonElement("n", n));
            return reply;
        }
    }
}
