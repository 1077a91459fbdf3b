// Stands in for the work item query language (WIQL) of Microsoft.TeamFoundation.WorkItemTracking.Client
// and the stored query hierarchy: queries are parsed and run against the local store's work items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum QueryType
    {
        Invalid,
        List,
        OneHop,
        Tree
    }

    public enum SortType
    {
        Ascending,
        Descending
    }

    public class SortField
    {
        public SortField(FieldDefinition fieldDefinition, SortType sortType)
        {
            FieldDefinition = fieldDefinition;
            SortType = sortType;
        }

        public FieldDefinition FieldDefinition { get; private set; }

        public SortType SortType { get; private set; }
    }

    public class DisplayFieldList : FieldDefinitionCollection
    {
        internal DisplayFieldList(IEnumerable<FieldDefinition> items) : base(items)
        {
        }
    }

    public class SortFieldList : ReadOnlyList<SortField>
    {
        internal SortFieldList(IEnumerable<SortField> items) : base(items)
        {
        }
    }

    public class InvalidQueryTextException : WorkItemTrackingException
    {
        public InvalidQueryTextException(string message) : base(message)
        {
        }
    }

    public class WorkItemCollection : ReadOnlyList<WorkItem>
    {
        internal WorkItemCollection(Query query, IEnumerable<WorkItem> items) : base(items)
        {
            Query = query;
        }

        public Query Query { get; private set; }

        public DisplayFieldList DisplayFields => Query.DisplayFieldList;

        public int IndexOf(WorkItem workItem) => Items.FindIndex(w => w.Id == workItem.Id);
    }

    /// <summary>
    /// A WIQL query over the store: flat (FROM WorkItems) or over links (FROM WorkItemLinks, with its
    /// MODE), with the select list, where clause, macros and order by.
    /// </summary>
    public class Query
    {
        private readonly Wiql _wiql;
        private readonly IDictionary _context;
        private readonly int[] _ids;
        private readonly int[] _revs;

        public Query(WorkItemStore store, string wiql) : this(store, wiql, (IDictionary)null)
        {
        }

        public Query(WorkItemStore store, string wiql, IDictionary context)
        {
            WorkItemStore = store;
            QueryString = wiql;
            _context = context;
            _wiql = Wiql.Parse(wiql);
        }

        public Query(WorkItemStore store, string wiql, int[] ids) : this(store, wiql, (IDictionary)null)
        {
            _ids = ids;
        }

        public Query(WorkItemStore store, string wiql, int[] ids, int[] revs) : this(store, wiql, ids)
        {
            _revs = revs;
        }

        /// <summary>
        /// dayPrecision is ignored in this stub. In the real client it makes date comparisons use
        /// whole days rather than exact times.
        /// </summary>
        public Query(WorkItemStore store, string wiql, IDictionary context, bool dayPrecision) : this(store, wiql, context)
        {
        }

        public WorkItemStore WorkItemStore { get; private set; }

        public string QueryString { get; private set; }

        public bool IsLinkQuery => _wiql.FromLinks;

        public bool IsTreeQuery => _wiql.FromLinks && _wiql.Modes.Contains("recursive");

        /// <summary>
        /// Fields the store does not define are silently dropped here. The real client rejects a
        /// query naming such a field when the query is built.
        /// </summary>
        public DisplayFieldList DisplayFieldList => new DisplayFieldList(_wiql.Select.Select(Definition).Where(d => d != null));

        public SortFieldList SortFieldList => new SortFieldList(_wiql.OrderBy.Select(o => new SortField(Definition(o.Field), o.Descending ? SortType.Descending : SortType.Ascending)).Where(s => s.FieldDefinition != null));

        public WorkItemLinkTypeEndCollection LinkTypeEnds => WorkItemStore.WorkItemLinkTypes.LinkTypeEnds;

        private FieldDefinition Definition(Wiql.FieldRef field)
        {
            var store = WorkItemStore.FieldDefinitions;
            FieldDefinition definition;
            return store.TryGetByName(field.Name, out definition) ? definition : null;
        }

        private IEnumerable<WorkItem> AllItems()
        {
            var data = WorkItemStore.Data;
            if (_ids != null)
            {
                for (var i = 0; i < _ids.Length; i++)
                {
                    var element = data.GetWorkItem(_ids[i]);
                    if (element != null)
                    {
                        yield return new WorkItem(WorkItemStore, element, _revs == null ? (int?)null : _revs[i]);
                    }
                }

                yield break;
            }

            foreach (var element in data.WorkItems.ToList())
            {
                yield return new WorkItem(WorkItemStore, element, null);
            }
        }

        private object Macro(string name)
        {
            var key = name.TrimStart('@');
            if (_context != null)
            {
                foreach (DictionaryEntry entry in _context)
                {
                    if (string.Equals(entry.Key.ToString().TrimStart('@'), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return entry.Value;
                    }
                }
            }

            switch (key.ToLowerInvariant())
            {
                case "me":
                    return WorkItemStore.UserDisplayName;
                case "today":
                    return DateTime.Today;
                default:
                    throw new InvalidQueryTextException("TF51011: The specified macro @" + key + " does not exist.");
            }
        }

        private static object FieldValue(WorkItem item, string name)
        {
            if (item == null)
            {
                return null;
            }

            Field field;
            if (item.Fields.TryGetByName(name, out field))
            {
                return field.Value;
            }

            return item.Value(name);
        }

        private Wiql.Row Row(WorkItem source, WorkItem target, WorkItemLinkTypeEnd end)
        {
            return new Wiql.Row
            {
                Field = (prefix, name) =>
                {
                    if (string.Equals(name, "System.Links.LinkType", StringComparison.OrdinalIgnoreCase))
                    {
                        return end == null ? null : end.ImmutableName;
                    }

                    return FieldValue(prefix == "target" ? target : source, name);
                },
                Macro = Macro
            };
        }

        private List<WorkItem> Sorted(IEnumerable<WorkItem> items)
        {
            IOrderedEnumerable<WorkItem> ordered = null;
            foreach (var order in _wiql.OrderBy)
            {
                Func<WorkItem, object> key = w => FieldValue(w, order.Field.Name);
                ordered = ordered == null
                    ? (order.Descending ? items.OrderByDescending(key, Wiql.ValueComparer.Instance) : items.OrderBy(key, Wiql.ValueComparer.Instance))
                    : (order.Descending ? ordered.ThenByDescending(key, Wiql.ValueComparer.Instance) : ordered.ThenBy(key, Wiql.ValueComparer.Instance));
            }

            return (ordered ?? items.OrderBy(w => w.Id)).ToList();
        }

        /// <summary>
        /// The items the query selects (for a link query, the items of its rows).
        /// </summary>
        public WorkItemCollection RunQuery()
        {
            if (_wiql.FromLinks)
            {
                var ids = RunLinkQuery().Select(l => l.TargetId).Distinct().ToList();
                return new WorkItemCollection(this, ids.Select(id => WorkItemStore.GetWorkItem(id)));
            }

            var matching = AllItems().Where(w => _wiql.Where == null || _wiql.Where.Test(Row(w, null, null)));
            return new WorkItemCollection(this, Sorted(matching));
        }

        public int RunCountQuery()
        {
            return _wiql.FromLinks ? RunLinkQuery().Length : RunQuery().Count;
        }

        /// <summary>
        /// Rows of a link query: each source item (SourceId 0) followed by its links that match.
        /// </summary>
        public WorkItemLinkInfo[] RunLinkQuery()
        {
            if (!_wiql.FromLinks)
            {
                throw new InvalidOperationException("TF248020: The query is not a link query.");
            }

            var all = AllItems().ToDictionary(w => w.Id);
            var sourceTest = _wiql.Where?.Part(Wiql.Side.Source);
            var linkTest = _wiql.Where?.Part(Wiql.Side.Link);
            var sources = Sorted(all.Values.Where(w => sourceTest == null || sourceTest.Test(Row(w, null, null))));
            var rows = new List<WorkItemLinkInfo>();
            var recursive = _wiql.Modes.Contains("recursive");
            var mustContain = _wiql.Modes.Contains("mustcontain");
            var doesNotContain = _wiql.Modes.Contains("doesnotcontain");

            Func<WorkItem, List<Tuple<WorkItemLinkTypeEnd, WorkItem>>> linksOf = source => source.WorkItemLinks
                .Where(l => all.ContainsKey(l.TargetId))
                .Select(l => Tuple.Create(l.LinkTypeEnd, all[l.TargetId]))
                .Where(t => linkTest == null || linkTest.Test(Row(source, t.Item2, t.Item1)))
                .Where(t => !recursive || t.Item1.IsForwardLink)
                .ToList();

            if (recursive)
            {
                var childIds = new HashSet<int>(sources.SelectMany(s => linksOf(s).Select(t => t.Item2.Id)));
                var visited = new HashSet<int>();
                Action<WorkItem, int, int> walk = null;
                walk = (item, parent, linkTypeId) =>
                {
                    if (!visited.Add(item.Id))
                    {
                        return;
                    }

                    rows.Add(new WorkItemLinkInfo { SourceId = parent, TargetId = item.Id, LinkTypeId = linkTypeId });
                    foreach (var link in linksOf(item))
                    {
                        walk(link.Item2, item.Id, link.Item1.Id);
                    }
                };
                foreach (var root in sources.Where(s => !childIds.Contains(s.Id)))
                {
                    walk(root, 0, 0);
                }

                return rows.ToArray();
            }

            foreach (var source in sources)
            {
                var links = linksOf(source);
                if ((mustContain && links.Count == 0) || (doesNotContain && links.Count > 0))
                {
                    continue;
                }

                rows.Add(new WorkItemLinkInfo { SourceId = 0, TargetId = source.Id, LinkTypeId = 0 });
                if (!doesNotContain)
                {
                    rows.AddRange(links.Select(l => new WorkItemLinkInfo { SourceId = source.Id, TargetId = l.Item2.Id, LinkTypeId = l.Item1.Id }));
                }
            }

            return rows.ToArray();
        }

        /// <summary>
        /// This stub runs the whole query before returning, so the result is already complete. The
        /// real client runs the query in the background.
        /// </summary>
        public ICancelableAsyncResult BeginQuery()
        {
            return new QueryResult(RunQuery());
        }

        public WorkItemCollection EndQuery(ICancelableAsyncResult result)
        {
            return ((QueryResult)result).Items;
        }

        private class QueryResult : ICancelableAsyncResult
        {
            public QueryResult(WorkItemCollection items)
            {
                Items = items;
            }

            public WorkItemCollection Items { get; private set; }

            public bool IsCompleted => true;

            public System.Threading.WaitHandle AsyncWaitHandle => new System.Threading.ManualResetEvent(true);

            public object AsyncState => null;

            public bool CompletedSynchronously => true;

            /// <summary>
            /// Does nothing in this stub. In the real client it cancels the running query.
            /// </summary>
            public void Cancel()
            {
            }
        }
    }

    public interface ICancelableAsyncResult : IAsyncResult
    {
        void Cancel();
    }

    /// <summary>
    /// The parsed form of a WIQL text.
    /// </summary>
    internal class Wiql
    {
        public enum Side
        {
            Source,
            Link
        }

        public class FieldRef
        {
            public string Prefix;
            public string Name;
        }

        public class Order
        {
            public FieldRef Field;
            public bool Descending;
        }

        public class Row
        {
            public Func<string, string, object> Field;
            public Func<string, object> Macro;
        }

        public List<FieldRef> Select = new List<FieldRef>();
        public bool FromLinks;
        public Expr Where;
        public List<Order> OrderBy = new List<Order>();
        public List<string> Modes = new List<string>();

        private List<string> _tokens;
        private int _pos;

        public static Wiql Parse(string text)
        {
            var wiql = new Wiql { _tokens = Tokenize(text) };
            wiql.ParseQuery();
            return wiql;
        }

        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '[')
                {
                    var end = text.IndexOf(']', i);
                    tokens.Add(text.Substring(i, end - i + 1));
                    i = end + 1;
                }
                else if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == c)
                        {
                            if (i + 1 < text.Length && text[i + 1] == c)
                            {
                                sb.Append(c);
                                i += 2;
                                continue;
                            }

                            break;
                        }

                        sb.Append(text[i++]);
                    }

                    i++;
                    tokens.Add("'" + sb);
                }
                else if ("<>!=".IndexOf(c) >= 0)
                {
                    var two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=")
                    {
                        tokens.Add(two);
                        i += 2;
                    }
                    else
                    {
                        tokens.Add(c.ToString());
                        i++;
                    }
                }
                else if ("(),.*+-".IndexOf(c) >= 0 && !(c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && (tokens.Count == 0 || IsOperator(tokens.Last()))))
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    var start = i;
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@' || (text[i] == '.' && char.IsDigit(text[start]))))
                    {
                        i++;
                    }

                    tokens.Add(text.Substring(start, i - start));
                }
            }

            return tokens;
        }

        private static bool IsOperator(string token) => new[] { "=", "<>", "!=", "<", ">", "<=", ">=", "(", "," }.Contains(token) || token.Equals("ever", StringComparison.OrdinalIgnoreCase);

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

        private bool IsWord(string word) => Peek != null && string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase);

        private bool Accept(string word)
        {
            if (IsWord(word))
            {
                _pos++;
                return true;
            }

            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw new InvalidQueryTextException("TF51006: The query statement is missing " + word + " near '" + Peek + "'.");
            }
        }

        private void ParseQuery()
        {
            Expect("select");
            if (!Accept("*"))
            {
                do
                {
                    Select.Add(ParseField());
                }
                while (Accept(","));
            }

            Expect("from");
            var from = _tokens[_pos++].Trim('[', ']');
            FromLinks = string.Equals(from, "WorkItemLinks", StringComparison.OrdinalIgnoreCase);
            if (!FromLinks && !string.Equals(from, "WorkItems", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidQueryTextException("TF51005: The query references a source " + from + " that does not exist.");
            }

            if (Select.Count == 0)
            {
                Select.Add(new FieldRef { Name = "System.Id" });
                Select.Add(new FieldRef { Name = "System.Title" });
            }

            if (Accept("where"))
            {
                Where = ParseOr();
            }

            while (Peek != null)
            {
                if (Accept("order"))
                {
                    Expect("by");
                    do
                    {
                        var order = new Order { Field = ParseField() };
                        if (Accept("desc"))
                        {
                            order.Descending = true;
                        }
                        else
                        {
                            Accept("asc");
                        }

                        OrderBy.Add(order);
                    }
                    while (Accept(","));
                }
                else if (Accept("mode"))
                {
                    Expect("(");
                    do
                    {
                        Modes.Add(_tokens[_pos++].ToLowerInvariant());
                    }
                    while (Accept(","));
                    Expect(")");
                }
                else if (Accept("asof"))
                {
                    // The ASOF date is skipped, so the query sees current values. The real client
                    // evaluates the query as of that date.
                    _pos++;
                }
                else
                {
                    throw new InvalidQueryTextException("TF51006: Unexpected '" + Peek + "' in the query.");
                }
            }
        }

        private FieldRef ParseField()
        {
            var first = _tokens[_pos++];
            while (!first.StartsWith("[", StringComparison.Ordinal) && IsWord(".") && !IsLinkEnd(first) && _pos + 1 < _tokens.Count)
            {
                first += "." + _tokens[_pos + 1];
                _pos += 2;
            }

            if (IsWord("."))
            {
                _pos++;
                var name = _tokens[_pos++];
                return new FieldRef { Prefix = first.Trim('[', ']').ToLowerInvariant(), Name = name.Trim('[', ']') };
            }

            return new FieldRef { Name = first.Trim('[', ']') };
        }

        private static bool IsLinkEnd(string token)
        {
            var name = token.Trim('[', ']');
            return string.Equals(name, "Source", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Target", StringComparison.OrdinalIgnoreCase);
        }

        private Expr ParseOr()
        {
            var left = ParseAnd();
            while (Accept("or"))
            {
                left = new Expr { Kind = "or", Left = left, Right = ParseAnd() };
            }

            return left;
        }

        private Expr ParseAnd()
        {
            var left = ParseUnary();
            while (Accept("and"))
            {
                left = new Expr { Kind = "and", Left = left, Right = ParseUnary() };
            }

            return left;
        }

        private Expr ParseUnary()
        {
            if (Accept("not"))
            {
                return new Expr { Kind = "not", Left = ParseUnary() };
            }

            if (Accept("("))
            {
                var inner = ParseOr();
                Expect(")");
                return inner;
            }

            var field = ParseField();
            var negate = Accept("not");
            string op;
            if (Accept("in"))
            {
                op = "in";
                if (Accept("group"))
                {
                    op = "ingroup";
                }
            }
            else if (Accept("under"))
            {
                op = "under";
            }
            else if (Accept("contains"))
            {
                // CONTAINS WORDS is matched as a plain substring here, unlike the real client's
                // full-text word search.
                Accept("words");
                op = "contains";
            }
            else if (Accept("ever"))
            {
                // EVER is treated as plain equality on the current value. The real client also
                // matches values from past revisions.
                op = "=";
            }
            else
            {
                op = _tokens[_pos++];
            }

            var condition = new Expr { Kind = "cmp", Field = field, Op = op, Negate = negate };
            if (op == "in")
            {
                Expect("(");
                do
                {
                    condition.Values.Add(ParseValue());
                }
                while (Accept(","));
                Expect(")");
            }
            else
            {
                condition.Values.Add(ParseValue());
            }

            return condition;
        }

        private Func<Row, object> ParseValue()
        {
            var token = _tokens[_pos++];
            if (token.StartsWith("'", StringComparison.Ordinal))
            {
                var text = token.Substring(1);
                return r => text;
            }

            if (token.StartsWith("@", StringComparison.Ordinal))
            {
                var offset = 0;
                if (IsWord("+") || IsWord("-"))
                {
                    var sign = _tokens[_pos++] == "-" ? -1 : 1;
                    offset = sign * int.Parse(_tokens[_pos++], CultureInfo.InvariantCulture);
                }

                return r =>
                {
                    var value = r.Macro(token);
                    return value is DateTime ? ((DateTime)value).AddDays(offset) : value;
                };
            }

            double number;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return r => number;
            }

            if (string.Equals(token, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(token, "false", StringComparison.OrdinalIgnoreCase))
            {
                var flag = bool.Parse(token);
                return r => flag;
            }

            _pos--;
            var field = ParseField();
            return r => r.Field(field.Prefix, field.Name);
        }

        public class Expr
        {
            public string Kind;
            public Expr Left;
            public Expr Right;
            public FieldRef Field;
            public string Op;
            public bool Negate;
            public List<Func<Row, object>> Values = new List<Func<Row, object>>();

            private IEnumerable<FieldRef> Fields => Kind == "cmp" ? new[] { Field } : new[] { Left, Right }.Where(e => e != null).SelectMany(e => e.Fields);

            private bool IsSourceOnly => Fields.All(f => f.Prefix != "target" && !string.Equals(f.Name, "System.Links.LinkType", StringComparison.OrdinalIgnoreCase));

            /// <summary>
            /// For a link query: the conditions on the source item alone, or the others (link and target).
            /// </summary>
            public Expr Part(Side side)
            {
                if (Kind == "and")
                {
                    var left = Left.Part(side);
                    var right = Right.Part(side);
                    return left == null ? right : right == null ? left : new Expr { Kind = "and", Left = left, Right = right };
                }

                return (side == Side.Source) == IsSourceOnly ? this : null;
            }

            public bool Test(Row row)
            {
                switch (Kind)
                {
                    case "and":
                        return Left.Test(row) && Right.Test(row);
                    case "or":
                        return Left.Test(row) || Right.Test(row);
                    case "not":
                        return !Left.Test(row);
                }

                var actual = row.Field(Field.Prefix, Field.Name);
                var values = Values.Select(v => v(row)).ToList();
                bool result;
                switch (Op)
                {
                    case "in":
                        result = values.Any(v => ValueComparer.Instance.Compare(actual, v) == 0);
                        break;
                    case "under":
                        var path = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty;
                        var root = Convert.ToString(values[0], CultureInfo.InvariantCulture) ?? string.Empty;
                        result = string.Equals(path, root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "contains":
                        result = (Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty).IndexOf(Convert.ToString(values[0], CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                    case "ingroup":
                        // IN GROUP never matches in this stub. The real client tests membership in
                        // the named group.
                        result = false;
                        break;
                    default:
                        var compare = ValueComparer.Instance.Compare(actual, values[0]);
                        switch (Op)
                        {
                            case "=":
                                result = compare == 0;
                                break;
                            case "<>":
                            case "!=":
                                result = compare != 0;
                                break;
                            case "<":
                                result = compare < 0;
                                break;
                            case ">":
                                result = compare > 0;
                                break;
                            case "<=":
                                result = compare <= 0;
                                break;
                            case ">=":
                                result = compare >= 0;
                                break;
                            default:
                                throw new InvalidQueryTextException("TF51006: Unknown operator " + Op + ".");
                        }

                        break;
                }

                return Negate ? !result : result;
            }
        }

        /// <summary>
        /// Compares field values as WIQL does: numbers and dates by value, text without case, empty
        /// equal to null.
        /// </summary>
        public class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                var xs = x as string;
                var ys = y as string;
                if (x == null || xs == string.Empty)
                {
                    return y == null || ys == string.Empty ? 0 : -1;
                }

                if (y == null || ys == string.Empty)
                {
                    return 1;
                }

                if (x is DateTime || y is DateTime)
                {
                    DateTime dx, dy;
                    if (TryDate(x, out dx) && TryDate(y, out dy))
                    {
                        return dx.CompareTo(dy);
                    }
                }

                double nx, ny;
                if (!(x is string && y is string) && TryNumber(x, out nx) && TryNumber(y, out ny))
                {
                    return nx.CompareTo(ny);
                }

                if (x is bool || y is bool)
                {
                    return string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase);
                }

                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }

            private static bool TryDate(object value, out DateTime date)
            {
                if (value is DateTime)
                {
                    date = (DateTime)value;
                    return true;
                }

                return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            }

            private static bool TryNumber(object value, out double number)
            {
                if (value is int || value is double || value is long || value is float || value is decimal)
                {
                    number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return true;
                }

                return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
        }
    }

    /// <summary>
    /// A stored query or query folder of a project.
    /// </summary>
    public abstract class QueryItem
    {
        protected QueryItem(string name)
        {
            Name = name;
            Id = Guid.NewGuid();
            IsNew = true;
        }

        internal XElement Element { get; set; }

        public string Name { get; set; }

        public Guid Id { get; internal set; }

        public QueryFolder Parent { get; internal set; }

        public bool IsNew { get; internal set; }

        public bool IsDeleted { get; private set; }

        public virtual Project Project => Parent?.Project;

        public bool IsPersonal => Path.StartsWith("My Queries", StringComparison.OrdinalIgnoreCase);

        public string Path => Parent == null || Parent is QueryHierarchy ? Name : Parent.Path + "/" + Name;

        public void Delete()
        {
            IsDeleted = true;
        }

        public override string ToString() => Name;
    }

    public class QueryDefinition : QueryItem
    {
        public QueryDefinition(string name, string queryText) : base(name)
        {
            QueryText = queryText;
        }

        public QueryDefinition(string name, string queryText, QueryFolder parent) : this(name, queryText)
        {
            parent?.Add(this);
        }

        public string QueryText { get; set; }

        public QueryType QueryType
        {
            get
            {
                try
                {
                    var wiql = Wiql.Parse(QueryText);
                    return !wiql.FromLinks ? QueryType.List : wiql.Modes.Contains("recursive") ? QueryType.Tree : QueryType.OneHop;
                }
                catch (InvalidQueryTextException)
                {
                    return QueryType.Invalid;
                }
            }
        }
    }

    public class QueryFolder : QueryItem, IEnumerable<QueryItem>, IEnumerable
    {
        protected readonly List<QueryItem> Children = new List<QueryItem>();

        public QueryFolder(string name) : base(name)
        {
        }

        public QueryFolder(string name, QueryFolder parent) : this(name)
        {
            parent?.Add(this);
        }

        public int Count => Children.Count(c => !c.IsDeleted);

        public QueryItem this[string name] => Children.FirstOrDefault(c => !c.IsDeleted && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        public QueryItem this[Guid id] => Children.FirstOrDefault(c => c.Id == id);

        public bool Contains(string name) => this[name] != null;

        public void Add(QueryItem item)
        {
            item.Parent = this;
            Children.Add(item);
        }

        public IEnumerator<QueryItem> GetEnumerator() => Children.Where(c => !c.IsDeleted).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Load(XElement element)
        {
            Element = element;
            foreach (var child in element.Elements())
            {
                QueryItem item;
                if (child.Name == "folder")
                {
                    var folder = new QueryFolder((string)child.Attribute("name"));
                    Add(folder);
                    folder.Load(child);
                    item = folder;
                }
                else
                {
                    item = new QueryDefinition((string)child.Attribute("name"), child.Value) { Element = child };
                    Add(item);
                }

                item.Id = Guid.Parse((string)child.Attribute("id"));
                item.IsNew = false;
            }
        }

        internal void Write(XElement element)
        {
            foreach (var child in Children.ToList())
            {
                if (child.IsDeleted)
                {
                    child.Element?.Remove();
                    Children.Remove(child);
                    continue;
                }

                if (child.Element == null)
                {
                    child.Element = new XElement(child is QueryFolder ? "folder" : "query", new XAttribute("name", child.Name), new XAttribute("id", child.Id));
                    element.Add(child.Element);
                }

                child.Element.SetAttributeValue("name", child.Name);
                var definition = child as QueryDefinition;
                if (definition != null)
                {
                    child.Element.Value = definition.QueryText ?? string.Empty;
                }

                (child as QueryFolder)?.Write(child.Element);
                child.IsNew = false;
            }
        }
    }

    /// <summary>
    /// The project's stored queries (Shared Queries, My Queries and their folders).
    /// </summary>
    public class QueryHierarchy : QueryFolder
    {
        private readonly Project _project;

        internal QueryHierarchy(Project project) : base(project.Name)
        {
            _project = project;
            var queries = project.Element.Element("queries");
            if (queries != null)
            {
                Load(queries);
            }

            IsNew = false;
        }

        public override Project Project => _project;

        public void Refresh()
        {
            Children.Clear();
            var queries = _project.Element.Element("queries");
            if (queries != null)
            {
                Load(queries);
            }
        }

        public void Save()
        {
            _project.Store.Data.Change(() =>
            {
                var queries = _project.Element.Element("queries");
                if (queries == null)
                {
                    queries = new XElement("queries");
                    _project.Element.Add(queries);
                }

                Write(queries);
                return 0;
            });
        }
    }
}
