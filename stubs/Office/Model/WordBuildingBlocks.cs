// Stands in for a Word template's building blocks (Template.BuildingBlockEntries, BuildingBlockTypes → Categories →
// BuildingBlocks, BuildingBlock): an entry keeps the content of the range it was made from as flat
// WordprocessingML and puts it back with Insert, as a quick part does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordTemplate : Template
    {
        internal readonly List<WordBuildingBlock> Blocks = new List<WordBuildingBlock>();

        public WordTemplate(string fullName)
        {
            FullName = fullName;
            BuildingBlockEntries = new Entries(this);
            BuildingBlockTypes = new Types(this);
        }

        public string FullName { get; }
        public BuildingBlockEntries BuildingBlockEntries { get; }
        public BuildingBlockTypes BuildingBlockTypes { get; }

        private static BuildingBlock At(IList<WordBuildingBlock> blocks, object index)
        {
            var block = index is string name ? blocks.FirstOrDefault(b => b.Name == name) : Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= blocks.Count ? blocks[Convert.ToInt32(index) - 1] : null;
            return block ?? throw new COMException("The requested member of the collection does not exist.");
        }

        public sealed class Entries : BuildingBlockEntries
        {
            private readonly WordTemplate _template;

            public Entries(WordTemplate template)
            {
                _template = template;
            }

            public int Count => _template.Blocks.Count;
            public BuildingBlock Item([Optional] ref object Index) => At(_template.Blocks, Index);

            /// <summary>
            /// Description and InsertOptions are ignored in this stub. Word keeps the description
            /// and inserts the block as content, as a paragraph or as a page, following
            /// InsertOptions.
            /// </summary>
            public BuildingBlock Add(string Name, WdBuildingBlockTypes Type, string Category, Range Range, [Optional] ref object Description, WdDocPartInsertOptions InsertOptions)
            {
                var block = new WordBuildingBlock(_template, Name, Type, Category ?? "General", Range.WordOpenXML, Range.Text);
                _template.Blocks.Add(block);
                return block;
            }
        }

        public sealed class Types : BuildingBlockTypes
        {
            private readonly WordTemplate _template;

            public Types(WordTemplate template)
            {
                _template = template;
            }

            public int Count => Enum.GetValues(typeof(WdBuildingBlockTypes)).Length;
            public BuildingBlockType Item(WdBuildingBlockTypes Index) => new BlockType(_template, Index);
        }

        public sealed class BlockType : BuildingBlockType, Categories
        {
            private readonly WordTemplate _template;
            private readonly WdBuildingBlockTypes _type;

            public BlockType(WordTemplate template, WdBuildingBlockTypes type)
            {
                _template = template;
                _type = type;
            }

            private List<string> Names => _template.Blocks.Where(b => b.Type == _type).Select(b => b.Category).Distinct().ToList();

            public string Name => _type.ToString().Substring("wdType".Length);
            public Categories Categories => this;
            public int Count => Names.Count;

            public Category Item([Optional] ref object Index)
            {
                var names = Names;
                var name = Index is string s ? names.FirstOrDefault(n => n == s) : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= names.Count ? names[Convert.ToInt32(Index) - 1] : null;
                return name == null ? throw new COMException("The requested member of the collection does not exist.") : new BlockCategory(_template, _type, name);
            }
        }

        public sealed class BlockCategory : Category, BuildingBlocks
        {
            private readonly WordTemplate _template;
            private readonly WdBuildingBlockTypes _type;

            public BlockCategory(WordTemplate template, WdBuildingBlockTypes type, string name)
            {
                _template = template;
                _type = type;
                Name = name;
            }

            private List<WordBuildingBlock> Items => _template.Blocks.Where(b => b.Type == _type && b.Category == Name).ToList();

            public string Name { get; }
            public BuildingBlocks BuildingBlocks => this;
            public int Count => Items.Count;
            public BuildingBlock Item([Optional] ref object Index) => At(Items, Index);
        }
    }

    public sealed class WordBuildingBlock : BuildingBlock
    {
        private readonly WordTemplate _template;
        private readonly string _wordOpenXml;

        public WordBuildingBlock(WordTemplate template, string name, WdBuildingBlockTypes type, string category, string wordOpenXml, string value)
        {
            _template = template;
            Name = name;
            Type = type;
            Category = category;
            _wordOpenXml = wordOpenXml;
            Value = value;
            ID = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        internal WdBuildingBlockTypes Type { get; }
        internal string Category { get; }

        public string ID { get; }
        public string Name { get; set; }
        public string Value { get; set; }

        public void Delete() => _template.Blocks.Remove(this);

        /// <summary>
        /// RichText is ignored here, so the block always keeps its formatting; in Word, RichText
        /// false inserts it as plain text.
        /// </summary>
        public Range Insert(Range Where, [Optional] ref object RichText)
        {
            object transform = System.Type.Missing;
            Where.InsertXML(_wordOpenXml, ref transform);
            return Where;
        }
    }
}
