/*
 * Builds a small presentation package as a zip in a temporary directory and runs the program's
 * entry point with four arguments: deck path, slide id, shape id and output path. The tests then
 * check the exit code and the bytes that were written. Slide 256 is empty. Slide 257 holds three
 * pictures: shape 4 links audio, shape 5 links video and shape 6 has no media.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace OpenXmlExtractor.Tests
{
    public class ExtractorTests
    {
        const string P = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
        const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own fresh
        /// directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Seeds 1 and 2 give different fixed contents, so a swap of audio and video would fail the
        /// byte comparison.
        /// </summary>
        readonly byte[] audio = Media(1), video = Media(2);

        static byte[] Media(int seed)
        {
            var bytes = new byte[200_000];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        static string Rels(string rels) =>
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + rels + "</Relationships>";

        static string Rel(string id, string type, string target) =>
            $"<Relationship Id=\"{id}\" Type=\"{R}{type}\" Target=\"{target}\"/>";

        static string Pic(int id, string media) =>
            $"<p:pic><p:nvPicPr><p:cNvPr id=\"{id}\" name=\"m\"/><p:cNvPicPr/><p:nvPr>{media}</p:nvPr></p:nvPicPr></p:pic>";

        string Deck()
        {
            string path = Path.Combine(dir, "deck.pptx");
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            // In Create mode only one entry can be open for writing at a time, so each entry
            // stream is disposed before the next entry is created.
            void Add(string name, object content)
            {
                using var stream = zip.CreateEntry(name).Open();
                if (content is string text) { using var writer = new StreamWriter(stream); writer.Write(text); }
                else stream.Write((byte[])content);
            }
            // The xml Default gives both slide parts the slide content type, and the Override
            // marks presentation.xml as the main part.
            Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                + "<Default Extension=\"mp3\" ContentType=\"audio/mpeg\"/><Default Extension=\"mp4\" ContentType=\"video/mp4\"/>"
                + "<Default Extension=\"xml\" ContentType=\"application/vnd.openxmlformats-officedocument.presentationml.slide+xml\"/>"
                + "<Override PartName=\"/ppt/presentation.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml\"/></Types>");
            Add("_rels/.rels", Rels(Rel("rId1", "officeDocument", "ppt/presentation.xml")));
            // Slide ids 256 and 257 map through rId1 and rId2 to slide1 and slide2 in the
            // presentation's rels file.
            Add("ppt/presentation.xml", $"<p:presentation {P}><p:sldIdLst><p:sldId id=\"256\" r:id=\"rId1\"/><p:sldId id=\"257\" r:id=\"rId2\"/></p:sldIdLst></p:presentation>");
            Add("ppt/_rels/presentation.xml.rels", Rels(Rel("rId1", "slide", "slides/slide1.xml") + Rel("rId2", "slide", "slides/slide2.xml")));
            Add("ppt/slides/slide1.xml", $"<p:sld {P}><p:cSld><p:spTree/></p:cSld></p:sld>");
            Add("ppt/slides/slide2.xml", $"<p:sld {P}><p:cSld><p:spTree>" + Pic(4, "<a:audioFile r:link=\"rId1\"/>")
                + Pic(5, "<a:videoFile r:link=\"rId2\"/>") + Pic(6, "") + "</p:spTree></p:cSld></p:sld>");
            // The r:link ids in slide2 resolve here, and the relative targets lead from ppt/slides
            // to ppt/media.
            Add("ppt/slides/_rels/slide2.xml.rels", Rels(Rel("rId1", "audio", "../media/media1.mp3") + Rel("rId2", "video", "../media/media2.mp4")));
            Add("ppt/media/media1.mp3", audio);
            Add("ppt/media/media2.mp4", video);
            return path;
        }

        /// <summary>
        /// Loads the program assembly by name and calls its entry point with the argument array,
        /// which requires that entry point to return an int.
        /// </summary>
        static int Run(params string[] args) =>
            (int)Assembly.Load("OpenXmlExtractor").EntryPoint.Invoke(null, new object[] { args });

        [Fact]
        public void WritesTheAudioAndVideoThatAShapePlays()
        {
            string deck = Deck(), output = Path.Combine(dir, "clip");
            // Both runs use the same output base, and the extension is taken from the media, so
            // the two files do not collide.
            Assert.Equal(0, Run(deck, "257", "4", output));
            Assert.Equal(audio, File.ReadAllBytes(output + ".mp3"));
            Assert.Equal(0, Run(deck, "257", "5", output));
            Assert.Equal(video, File.ReadAllBytes(output + ".mp4"));
        }

        [Fact]
        public void AnswersEachOutcomeWithItsCode()
        {
            string deck = Deck(), output = Path.Combine(dir, "clip");
            // Cases: slide 258 is not listed (1); slide 256 has no shape 4 (3); shape 6 plays
            // nothing (4); the output folder does not exist (8).
            Assert.Equal(1, Run(deck, "258", "4", output));
            Assert.Equal(3, Run(deck, "256", "4", output));
            Assert.Equal(4, Run(deck, "257", "6", output));
            Assert.Equal(8, Run(deck, "257", "4", Path.Combine(dir, "missing", "clip")));
        }
    }
}
