// Plain stand-in for PowerPoint, the host program that PptImporter drives late-bound through the
// ProgId "PowerPoint.Application". It answers just the members PptImporter uses, reading the
// presentation from a .pptx (a zip of XML): slide order and size, each shape's id, text, title and
// group, the notes' placeholders, and each slide's main-sequence effects (trigger, target shape,
// paragraph, exit). Export draws a white image of the asked size; it renders nothing more.
// Office flags are Int32 (-1 true, 0 false), sizes Single, texts String.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace TalviTec.MediaDEPO.Author.PowerPoint
{
    [ComVisible(true)]
    [ProgId("PowerPoint.Application")]
    public class PowerPointApplication
    {
        public string Version
        {
            // Always reports 16.0 here; PowerPoint returns the version of the program that is
            // installed.
            get { return "16.0"; }
        }

        public Presentations Presentations
        {
            get { return new Presentations(); }
        }
    }

    public class Presentations
    {
        /// <summary>
        /// Only the file name is used: readOnly, untitled and withWindow are ignored, whereas
        /// PowerPoint honours these flags when it opens the file.
        /// </summary>
        public Presentation Open(string fileName, int readOnly, int untitled, int withWindow)
        {
            return new Presentation(fileName);
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; internal set; }
        public float SlideHeight { get; internal set; }
    }

    public class Presentation
    {
        private const string P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private const string A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        internal readonly List<Slide> SlideList = new List<Slide>();

        internal Presentation(string fileName)
        {
            PageSetup = new PageSetup();
            using (ZipArchive zip = ZipFile.OpenRead(fileName))
            {
                XmlDocument presentation = Load(zip, "ppt/presentation.xml");
                XmlNamespaceManager ns = Names(presentation);
                XmlElement size = (XmlElement)presentation.SelectSingleNode("/p:presentation/p:sldSz", ns);
                PageSetup.SlideWidth = long.Parse(size.GetAttribute("cx")) / 12700f;
                PageSetup.SlideHeight = long.Parse(size.GetAttribute("cy")) / 12700f;
                Dictionary<string, string> rels = Relations(zip, "ppt/presentation.xml");
                foreach (XmlElement id in presentation.SelectNodes("/p:presentation/p:sldIdLst/p:sldId", ns))
                {
                    SlideList.Add(ReadSlide(zip, rels[id.GetAttribute("id", R)]));
                }
            }
        }

        public PageSetup PageSetup { get; private set; }

        public Slides Slides
        {
            get { return new Slides(this); }
        }

        /// <summary>
        /// Does nothing here; PowerPoint closes the presentation and frees it.
        /// </summary>
        public void Close()
        {
        }

        private Slide ReadSlide(ZipArchive zip, string path)
        {
            XmlDocument doc = Load(zip, path);
            XmlNamespaceManager ns = Names(doc);
            Slide slide = new Slide(this);
            foreach (XmlElement element in doc.SelectNodes("/p:sld/p:cSld/p:spTree/p:sp | /p:sld/p:cSld/p:spTree/p:grpSp", ns))
            {
                slide.Shapes.List.Add(ReadShape(element, ns, slide.Shapes));
            }
            string notes;
            if (Relations(zip, path).TryGetValue("notesSlide", out notes))
            {
                XmlDocument notesDoc = Load(zip, notes);
                foreach (XmlElement element in notesDoc.SelectNodes("/p:notes/p:cSld/p:spTree/p:sp", Names(notesDoc)))
                {
                    slide.NotesPage.Shapes.List.Add(ReadShape(element, Names(notesDoc), slide.NotesPage.Shapes));
                }
            }
            XmlNode mainSequence = doc.SelectSingleNode("//p:seq/p:cTn[@nodeType='mainSeq']", ns);
            if (mainSequence != null)
            {
                foreach (XmlElement effect in mainSequence.SelectNodes(".//p:cTn[@presetClass]", ns))
                {
                    XmlElement target = (XmlElement)effect.SelectSingleNode(".//p:spTgt", ns);
                    XmlElement range = (XmlElement)effect.SelectSingleNode(".//p:spTgt/p:txEl/p:pRg", ns);
                    string nodeType = effect.GetAttribute("nodeType");
                    slide.Effects.Add(new Effect(
                        slide.Shapes.Find(int.Parse(target.GetAttribute("spid"))),
                        nodeType == "clickEffect" ? 1 : nodeType == "withEffect" ? 2 : nodeType == "afterEffect" ? 3 : 0,
                        range == null ? -1 : int.Parse(range.GetAttribute("st")) + 1,
                        effect.GetAttribute("presetClass") == "exit"));
                }
            }
            return slide;
        }

        private static Shape ReadShape(XmlElement element, XmlNamespaceManager ns, Shapes parent)
        {
            Shape shape = new Shape(parent);
            shape.Id = int.Parse(((XmlElement)element.SelectSingleNode("*/p:cNvPr", ns)).GetAttribute("id"));
            XmlElement placeholder = (XmlElement)element.SelectSingleNode("*/p:nvPr/p:ph", ns);
            shape.IsPlaceholder = placeholder != null;
            shape.IsTitle = placeholder != null && placeholder.GetAttribute("type").EndsWith("itle");
            if (element.LocalName == "grpSp")
            {
                shape.Group = new List<Shape>();
                foreach (XmlElement child in element.SelectNodes("p:sp | p:grpSp", ns))
                {
                    shape.Group.Add(ReadShape(child, ns, parent));
                }
            }
            else if (element.SelectSingleNode("p:txBody", ns) != null)
            {
                shape.Paragraphs = new List<Paragraph>();
                foreach (XmlElement p in element.SelectNodes("p:txBody/a:p", ns))
                {
                    StringBuilder text = new StringBuilder();
                    foreach (XmlElement run in p.SelectNodes("a:r/a:t | a:br", ns))
                    {
                        text.Append(run.LocalName == "br" ? "\v" : run.InnerText);
                    }
                    shape.Paragraphs.Add(new Paragraph { Text = text });
                }
            }
            return shape;
        }

        private static XmlDocument Load(ZipArchive zip, string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            using (Stream stream = zip.GetEntry(path).Open())
            {
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// The part's relationships: by id, and by the last segment of their type.
        /// </summary>
        private static Dictionary<string, string> Relations(ZipArchive zip, string path)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string folder = Path.GetDirectoryName(path).Replace('\\', '/');
            string rels = folder + "/_rels/" + Path.GetFileName(path) + ".rels";
            if (zip.GetEntry(rels) == null)
            {
                return result;
            }
            foreach (XmlElement rel in Load(zip, rels).DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string target = Path.GetFullPath(Path.Combine("/" + folder, rel.GetAttribute("Target"))).Replace('\\', '/').Substring(Path.GetFullPath("/").Length);
                result[rel.GetAttribute("Id")] = target;
                result[rel.GetAttribute("Type").Split('/').Last()] = target;
            }
            return result;
        }

        private static XmlNamespaceManager Names(XmlDocument doc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("p", P);
            ns.AddNamespace("a", A);
            return ns;
        }
    }

    public class Slides
    {
        private readonly Presentation _presentation;

        internal Slides(Presentation presentation)
        {
            _presentation = presentation;
        }

        public int Count
        {
            get { return _presentation.SlideList.Count; }
        }

        public Slide Item(int index)
        {
            return _presentation.SlideList[index - 1];
        }
    }

    public class Slide
    {
        private readonly Presentation _presentation;
        internal readonly List<Effect> Effects = new List<Effect>();

        internal Slide(Presentation presentation)
        {
            _presentation = presentation;
            Shapes = new Shapes { Slide = this };
            NotesPage = new NotesPage();
        }

        public Shapes Shapes { get; private set; }
        public NotesPage NotesPage { get; private set; }

        public TimeLine TimeLine
        {
            get { return new TimeLine(this); }
        }

        /// <summary>
        /// Copies the slide (shapes, texts, effects and notes) right after itself.
        /// </summary>
        public Slide Duplicate()
        {
            // Returns the copy as a Slide; PowerPoint's Slide.Duplicate returns a SlideRange that
            // holds the new slide.
            Slide copy = new Slide(_presentation);
            Dictionary<Shape, Shape> map = new Dictionary<Shape, Shape>();
            foreach (Shape shape in Shapes.List)
            {
                copy.Shapes.List.Add(shape.Copy(copy.Shapes, map));
            }
            foreach (Shape shape in NotesPage.Shapes.List)
            {
                copy.NotesPage.Shapes.List.Add(shape.Copy(copy.NotesPage.Shapes, map));
            }
            foreach (Effect effect in Effects)
            {
                copy.Effects.Add(new Effect(map[effect.Shape], effect.Timing.TriggerType, effect.ParagraphIndex, effect.Exit == -1));
            }
            _presentation.SlideList.Insert(_presentation.SlideList.IndexOf(this) + 1, copy);
            return copy;
        }

        public void Delete()
        {
            _presentation.SlideList.Remove(this);
        }

        /// <summary>
        /// Writes a white JPEG image of the given size.
        /// </summary>
        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight)
        {
            // filterName is ignored and the image is always a blank white JPEG; PowerPoint renders
            // the slide in the format the filter names.
            using (Bitmap bitmap = new Bitmap(scaleWidth, scaleHeight))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                }
                using (FileStream stream = File.Create(fileName))
                {
                    bitmap.Save(stream, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// Drops the effects of a deleted shape, as PowerPoint does.
        /// </summary>
        internal void RemoveEffectsOf(Shape shape)
        {
            Effects.RemoveAll(e => e.Shape == shape);
        }
    }

    public class NotesPage
    {
        internal NotesPage()
        {
            Shapes = new Shapes();
        }

        public Shapes Shapes { get; private set; }
    }

    public class TimeLine
    {
        private readonly Slide _slide;

        internal TimeLine(Slide slide)
        {
            _slide = slide;
        }

        public Sequence MainSequence
        {
            get { return new Sequence(_slide); }
        }
    }

    public class Sequence
    {
        private readonly Slide _slide;

        internal Sequence(Slide slide)
        {
            _slide = slide;
        }

        public int Count
        {
            get { return _slide.Effects.Count; }
        }

        public Effect Item(int index)
        {
            return _slide.Effects[index - 1];
        }
    }

    public class Timing
    {
        public int TriggerType { get; internal set; }
    }

    public class Effect
    {
        internal readonly int ParagraphIndex;

        internal Effect(Shape shape, int triggerType, int paragraph, bool exit)
        {
            Shape = shape;
            Timing = new Timing { TriggerType = triggerType };
            ParagraphIndex = paragraph;
            Exit = exit ? -1 : 0;
        }

        public Shape Shape { get; private set; }
        public Timing Timing { get; private set; }
        public int Exit { get; private set; }

        /// <summary>
        /// The animated paragraph (1-based); an effect on the whole shape has none.
        /// </summary>
        public int Paragraph
        {
            get
            {
                if (ParagraphIndex < 0)
                {
                    throw new InvalidOperationException("the effect is not on a paragraph");
                }
                return ParagraphIndex;
            }
        }
    }

    public class Shapes
    {
        internal readonly List<Shape> List = new List<Shape>();
        internal Slide Slide;

        public int Count
        {
            get { return List.Count; }
        }

        public Shape Item(int index)
        {
            return List[index - 1];
        }

        public int HasTitle
        {
            get { return List.Any(s => s.IsTitle) ? -1 : 0; }
        }

        public Shape Title
        {
            get { return List.First(s => s.IsTitle); }
        }

        public Shapes Placeholders
        {
            get
            {
                Shapes placeholders = new Shapes();
                placeholders.List.AddRange(List.Where(s => s.IsPlaceholder));
                return placeholders;
            }
        }

        internal Shape Find(int id)
        {
            foreach (Shape shape in List)
            {
                Shape found = shape.Find(id);
                if (found != null)
                {
                    return found;
                }
            }
            throw new InvalidDataException("no shape " + id);
        }
    }

    internal class Paragraph
    {
        internal StringBuilder Text;
        internal int Bullet;
    }

    public class Shape
    {
        private readonly Shapes _parent;
        internal int Id;
        internal bool IsTitle;
        internal bool IsPlaceholder;
        internal List<Paragraph> Paragraphs;
        internal List<Shape> Group;

        internal Shape(Shapes parent)
        {
            _parent = parent;
        }

        public int HasTextFrame
        {
            get { return Paragraphs != null ? -1 : 0; }
        }

        public TextFrame TextFrame
        {
            get { return new TextFrame(this); }
        }

        /// <summary>
        /// Gives the same TextFrame type as TextFrame; in PowerPoint, TextFrame2 is the Office
        /// TextFrame2 object, whose TextRange is a TextRange2.
        /// </summary>
        public TextFrame TextFrame2
        {
            get { return new TextFrame(this); }
        }

        /// <summary>
        /// The shapes of a group; a shape that is not a group throws, as the COM call does.
        /// </summary>
        public Shapes GroupItems
        {
            get
            {
                if (Group == null)
                {
                    throw new InvalidOperationException("the shape is not a group");
                }
                Shapes items = new Shapes();
                items.List.AddRange(Group);
                return items;
            }
        }

        public void Delete()
        {
            // A shape inside a group has the slide's Shapes as its parent, so deleting it here
            // leaves it in its group's list while still dropping its effects; PowerPoint removes
            // it from the group.
            _parent.List.Remove(this);
            if (_parent.Slide != null)
            {
                _parent.Slide.RemoveEffectsOf(this);
            }
        }

        internal Shape Find(int id)
        {
            if (Id == id)
            {
                return this;
            }
            return Group == null ? null : Group.Select(s => s.Find(id)).FirstOrDefault(s => s != null);
        }

        internal Shape Copy(Shapes parent, Dictionary<Shape, Shape> map)
        {
            Shape copy = new Shape(parent) { Id = Id, IsTitle = IsTitle, IsPlaceholder = IsPlaceholder };
            if (Paragraphs != null)
            {
                copy.Paragraphs = Paragraphs.Select(p => new Paragraph { Text = new StringBuilder(p.Text.ToString()), Bullet = p.Bullet }).ToList();
            }
            if (Group != null)
            {
                copy.Group = Group.Select(s => s.Copy(parent, map)).ToList();
            }
            map[this] = copy;
            return copy;
        }
    }

    public class TextFrame
    {
        private readonly Shape _shape;

        internal TextFrame(Shape shape)
        {
            _shape = shape;
        }

        public int HasText
        {
            get { return _shape.Paragraphs != null && _shape.Paragraphs.Any(p => p.Text.Length > 0) ? -1 : 0; }
        }

        public TextRange TextRange
        {
            get { return new TextRange(_shape.Paragraphs, -1, -1); }
        }
    }

    /// <summary>
    /// The whole text (paragraphs joined with CR), one paragraph, or one character.
    /// </summary>
    public class TextRange
    {
        private readonly List<Paragraph> _paragraphs;
        private readonly int _paragraph;
        private readonly int _character;

        internal TextRange(List<Paragraph> paragraphs, int paragraph, int character)
        {
            _paragraphs = paragraphs;
            _paragraph = paragraph;
            _character = character;
        }

        public string Text
        {
            get
            {
                if (_paragraph < 0)
                {
                    return string.Join("\r", _paragraphs.Select(p => p.Text.ToString()));
                }
                StringBuilder text = _paragraphs[_paragraph].Text;
                return _character < 0 ? text.ToString() : text[_character].ToString();
            }
            set
            {
                // Only a one-character range can be written: on a paragraph or on the whole text
                // the index here is -1, so the call throws, whereas PowerPoint replaces the text
                // of any range.
                StringBuilder text = _paragraphs[_paragraph].Text;
                text.Remove(_character, 1).Insert(_character, value);
            }
        }

        /// <summary>
        /// The number of items: paragraphs of the whole text, characters of a paragraph.
        /// </summary>
        public int Count
        {
            get { return _paragraph < 0 ? _paragraphs.Count : _paragraphs[_paragraph].Text.Length; }
        }

        public TextRange Item(int index)
        {
            return _paragraph < 0 ? new TextRange(_paragraphs, index - 1, -1) : new TextRange(_paragraphs, _paragraph, index - 1);
        }

        /// <summary>
        /// Takes no start or length and returns this same range, so Item and Count work on
        /// paragraphs of the whole text and on characters of one paragraph; PowerPoint's Paragraphs
        /// and Characters take a start and a length and return that sub-range.
        /// </summary>
        public TextRange Paragraphs
        {
            get { return this; }
        }

        public TextRange Characters
        {
            get { return this; }
        }

        public ParagraphFormat ParagraphFormat
        {
            get { return new ParagraphFormat(_paragraphs[_paragraph]); }
        }
    }

    public class ParagraphFormat
    {
        internal ParagraphFormat(Paragraph paragraph)
        {
            Bullet = new Bullet(paragraph);
        }

        public Bullet Bullet { get; private set; }
    }

    public class Bullet
    {
        private readonly Paragraph _paragraph;

        internal Bullet(Paragraph paragraph)
        {
            _paragraph = paragraph;
        }

        public int Character
        {
            // Starts at 0 for every paragraph read from the file, because the reader takes no
            // bullet from it; PowerPoint reports the paragraph's actual bullet character.
            get { return _paragraph.Bullet; }
            set { _paragraph.Bullet = value; }
        }
    }
}
