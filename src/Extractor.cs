/*
 * Opens a presentation package read-only, finds the slide matching the given slide id, then the
 * picture shape with the given numeric id, and reads that picture's linked audio or video
 * relationship. The relationship's URI picks out one media data part, whose bytes are written to
 * the output path plus the media file's extension. Detected failures return distinct codes from 1
 * to 8 and success returns 0, while missing or non-numeric arguments throw instead.
 */
using System;
using System.Linq;
using DocumentFormat;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Presentation;
using System.IO;
using Picture = DocumentFormat.OpenXml.Presentation.Picture;

namespace OpenXmlExtractor
{
    class Extractor
    {
        /// <summary>
        /// Expects four arguments in order: presentation path, slide id as text, picture shape id
        /// as an integer, and output path without extension.
        /// </summary>
        public static int DoExtract(string[] args)
        {
            int returningStatus;

            string filePath = args[0];
            string slideId = args[1];
            int shapeId = Int32.Parse(args[2]);
            string outputPath = args[3];
            string mediaRelativePath = "";

            using (PresentationDocument doc = PresentationDocument.Open(filePath, false))
            {
            var ppart = doc.PresentationPart;

            var slideIdList = ppart.Presentation.ChildElements.OfType<SlideIdList>().First().Cast<SlideId>();
            var slideRelIdList = from currSlideId in slideIdList
                                where currSlideId.Id == slideId
                                select currSlideId.RelationshipId;
            // Status 1 covers both no matching slide id and a relationship that does not lead to a
            // slide part.
            SlidePart slidePart = (slideRelIdList.Count() >= 1) ? ppart.GetPartById(slideRelIdList.First()) as SlidePart : null;
            if (slidePart == null)
            {
                returningStatus = 1;
                return returningStatus;
            }

            var slide = slidePart != null ? slidePart.Slide : null;
            string mediaLink = "";
            if (slide != null)
            {
                var slidesTreeElements = slide.CommonSlideData.ShapeTree.ChildElements;
                // Only pictures that are direct children of the shape tree are searched, so a
                // picture nested inside a group shape yields status 3.
                var pics = from picture in slidesTreeElements.OfType<Picture>()
                            where picture.NonVisualPictureProperties.NonVisualDrawingProperties.Id == shapeId
                            select picture;
                if (pics.Count() >= 1)
                {
                    var pic = pics.First();
                    AudioFromFile audioFromFile = null;
                    VideoFromFile videoFromFile = null;

                    // Single throws InvalidOperationException when there is no match or more than
                    // one, so audio is tried first and video only if audio fails. If neither gives
                    // exactly one element, status 4 is returned.
                    try {
                        audioFromFile = pic.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.ChildElements.Single(elem => elem is AudioFromFile) as AudioFromFile;
                    }catch (InvalidOperationException){
                        try {
                            videoFromFile = pic.NonVisualPictureProperties.ApplicationNonVisualDrawingProperties.ChildElements.Single(elem => elem is VideoFromFile) as VideoFromFile;
                        } catch (InvalidOperationException) {
                            returningStatus = 4;
                            return returningStatus;
                        }
                    }
                    if(audioFromFile != null)
                    {
                        mediaLink = audioFromFile.Link;
                    }
                    else if(videoFromFile != null)
                    {
                        mediaLink = videoFromFile.Link;
                    }
                }
                else
                {
                    returningStatus = 3;
                    return returningStatus;
                }
            }
            else
            {
                returningStatus = 2;
                return returningStatus;
            }
            // An audio or video element whose link is empty yields status 5.
            if(mediaLink == "")
            {
                returningStatus = 5;
                return returningStatus;
            }

                // The link is a relationship id on the slide part, and the relationship's URI is
                // the key used to find the matching media part among the package's data parts.
                var mediaUri = slidePart.GetReferenceRelationship(mediaLink).Uri;
                mediaRelativePath = mediaUri.ToString();


                var dps = doc.DataParts.OfType<MediaDataPart>();
                var thedps = from tempDP in dps
                              where tempDP.Uri.ToString() == mediaRelativePath
                              select tempDP;

                // Both a missing part and duplicate parts with the same URI give status 6.
                if (thedps.Count() != 1)
                {
                    returningStatus = 6;
                    return returningStatus;
                }
                try {
            using (Stream strm = thedps.First().GetStream())
            {
                // The whole media part is buffered in memory, and its length is cast to int.
                byte[] b = new byte[strm.Length];
                strm.ReadExactly(b, 0, (int)strm.Length);
                // The extension is the text after the last dot, so "/ppt/media/media1.mp4" gives
                // ".mp4"; with no dot the whole URI follows the added dot.
                string extension = '.' + mediaRelativePath.Split('.').Last<string>();
                try
                {
                    // FileMode.Create overwrites any existing file at the target path.
                    using (FileStream fs = new FileStream(outputPath + extension, FileMode.Create))
                    {
                        fs.Write(b, 0, (int)strm.Length);
                    }
                }
                catch
                {
                    // Write failures return 8 here, so the outer catch only sees failures in
                    // opening or reading the media stream, which return 7.
                    returningStatus = 8;
                    return returningStatus;
                }
            }
            }
            catch {
                returningStatus = 7;
                return returningStatus;
            }
            returningStatus = 0;
            return returningStatus;
            }
        }
    }
}
