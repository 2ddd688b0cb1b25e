using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Report;
using SytaRen.Utilities.Extensions;
using sharpPDF;
using sharpPDF.Enumerators;
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using SytaRen.Utilities;

namespace SytaRen.Reports
{
    // the word card structure just has a word for now
    public class WordCard
    {
        // the word to be displayed on the word card
        public string Word;
    }

    // class to generate PDF of word cards for a list of words
    public class WordCardExporter
    {
        // pdf file constants
        static readonly predefinedFont PDF_FONT = predefinedFont.csHelvetica;
        static readonly LibraryExtensions.PaperType PDF_PAPER_TYPE = LibraryExtensions.PaperType.A4;
        static readonly string logoResourcePath = "Sprites/SytaRen_Logo40";
        static readonly float UI_TO_PAPER_SCALE = 0.5f;

        // buffer distance between components placement
        static readonly int COMPONENT_BUFFER = 25;

        // CanvasExporter injection for rendering components as images
        [Inject]
        public CanvasExporter CanvasExporter { private get; set; }

        // ReportElementFactory injection for instantiating components
        [Inject]
        public ReportElementFactory ElementFactory { private get; set; }
        
        // ExportToPDF takes the list of words, renders them onto a PDF file, and saves that to file
        public void ExportToPDF(WordCard[] Words, string title, string path, int xTiles = 2, int yTiles = 4)
        {
            // determine page layout
            pdfDocument pdf = new pdfDocument(title, "SytaRen", false);
            pdfPage page = pdf.addPage(PDF_PAPER_TYPE);
            pdfColor textColor = new pdfColor(predefinedColor.csBlack);

            // determine the tile size of each word card based on page size
            int tileWidth = page.width / xTiles, tileHeight = page.height / yTiles;
            // Each card is inset by a twentieth of the page width on every side of its tile.
            int tileBuffer = page.width / 20;

            // determine the font size to be used for the word
            int fontSize = 48 / xTiles;

            // the number of words to print (used to control process)
            int wordCount = 0;

            // the index of the word card on the page
            int localWordCardInd = 0;

            // loop until all words are printed
            while(wordCount < Words.Length)
            {
                WordCard wc = Words[wordCount];

                // When the current page's tiles are used up, a new page starts and placement
                // restarts at its first tile.
                if (localWordCardInd >= xTiles * yTiles)
                {
                    localWordCardInd = 0;
                    page = pdf.addPage(PDF_PAPER_TYPE);
                }

                // PDF y grows upward, so the row index is flipped to fill the page top to bottom;
                // with 2x4 tiles, card 0 is at column 0, row 3.
                int pcol = localWordCardInd % xTiles, prow = yTiles - (localWordCardInd / xTiles) - 1;

                int xstart = pcol * tileWidth + tileBuffer;
                int ystart = prow * tileHeight + tileBuffer;
                int cardWidth = tileWidth - tileBuffer - tileBuffer, cardHeight = tileHeight - tileBuffer - tileBuffer;

                // print the word, centered, on the PDF file
                page.addParagraph(wc.Word, xstart, ystart + (cardHeight / 2) - fontSize / 4, PDF_FONT, fontSize, cardWidth, 0, predefinedAlignment.csCenter, textColor);

                // draw a rectangle around the word card
                page.drawLine(xstart, ystart, xstart + cardWidth, ystart, textColor, 1); // bottom
                page.drawLine(xstart, ystart, xstart, ystart + cardHeight, textColor, 1); // left
                page.drawLine(xstart + cardWidth, ystart, xstart + cardWidth, ystart + cardHeight, textColor, 1); // right
                page.drawLine(xstart, ystart + cardHeight, xstart + cardWidth, ystart + cardHeight, textColor, 1); // top

                // add app's logo to the bottom of the word card
                AddMiniLogo(page, xstart + cardWidth - 35, ystart + 5, 30, 10);

                wordCount++;
                localWordCardInd++;
            }

            // save the PDF file to the provided path
            pdf.createPDF(path);
            // The page count rounds up: 9 words at 8 per page give (9-1)/8+1 = 2 pages; with no
            // words it prints 1 although only one blank page exists.
            Debug.LogFormat("Word Cards Exported, {0} words, {1} pages, to file {2}", wordCount, (wordCount - 1) / (xTiles * yTiles) + 1, path);
        }

        // AddMiniLogo adds a small logo image to the PDF page to brand the word cards
        void AddMiniLogo(pdfPage page, int x, int y, int width, int height)
        {
            // The logo is reloaded and re-encoded for each card.
            Texture2D logo = Resources.Load<Texture2D>(logoResourcePath);
            byte[] logoJPEG = TextureToJpeg(logo);
            page.addImage(logoJPEG, x, y, logo.width, logo.height, width, height);
        }

        // PlaceComponent places a new component with provided data on the provided page in the provided bound
        // returns false in case component began to cross bounds
        bool PlaceComponent(Report.ComponentData comp, Rect bounds, pdfPage page, out int totalHeight)
        {
            // fetch component type definition
            var componentType = ComponentType.Get(comp.ComponentType);

            // calculate layout
            ReportLayoutCalculator calc = new ReportLayoutCalculator(componentType, PaperToScreen((int)bounds.width));
            // Elements are placed in layout order, so each actual height fed back below can move
            // the later elements.
            var orderedElements = calc.GetOrderedElements(comp.GetMentionedElements());

            // foreach mentioned element
            int elemsPlaced = 0;
            foreach (string elem in orderedElements)
            {
                // prepare data
                var placedElem = componentType.Elements.First(pe => pe.Name == Utils.SeparateNumber(elem).Item1);
                var rect = calc.GetBoundsForElement(elem);
                var paperRect = ComponentRectToPaper(placedElem, rect, (int) bounds.xMin, (int) bounds.yMax);
                int actualHeight = 0;

                // retrieve element data from comp ELEM_NAME
                if (!comp.ElementHidden[elem])
                {
                    // A hidden element still reports a zero height to the calculator, so layout
                    // continues past it.
                    var elemData = comp.ElementData.TryGetWithDefault(elem, null);
                    var elemConfig = GetElementConfig(comp, elem);
                    // place element
                    actualHeight = PlaceElement(page, placedElem.ElementType, elemData, elemConfig, paperRect);
                    elemsPlaced++;
                }

                // notify layout calculator of the actual height
                calc.SetActualHeight(elem, PaperToScreen(actualHeight));

                // return false in case the element ended up outside the area
                int relativeHeight = ScreenToPaper(calc.GetCurrentHeight());
                // On overflow, every element this component placed on the page is removed, so the
                // caller can retry it elsewhere with no partial remains.
                if(relativeHeight > bounds.height)
                {
                    totalHeight = 0;

                    page.UndoLastElements(elemsPlaced);
                    return false;
                }
            }

            totalHeight = ScreenToPaper(calc.GetCurrentHeight());
            return true;
        }

        object GetElementConfig(Report.ComponentData comp, string elem)
        {
            string elemBase = Utils.SeparateNumber(elem).Item1;
            var componentType = ComponentType.Get(comp.ComponentType);
            return componentType.Elements.First(pe => pe.Name == elemBase).ElementConfig;
        }

        // PlaceElement places a component element with given data and config at the provided location on provided page
        // returns the actual height of the component, in paper
        int PlaceElement(pdfPage page, ReportElementType type, object elemData, object elemConfig, Rect paperRect)
        {
            switch (type)
            {
                case ReportElementType.Heading:
                    {
                        // Heading, subheading and legend sizes are screen points, which PlaceText
                        // halves to paper size.
                        string text = elemData as string;
                        return PlaceText(page, text, paperRect, PDF_FONT, 16);
                    }

                case ReportElementType.Subheading:
                    {
                        string text = elemData as string;
                        return PlaceText(page, text, paperRect, PDF_FONT, 26);
                    }

                case ReportElementType.Legend:
                    {
                        string text = elemData as string;
                        return PlaceText(page, text, paperRect, PDF_FONT, 32, predefinedAlignment.csCenter);
                    }

                case ReportElementType.Image:
                    {
                        string resourcePath = elemData as string;
                        return PlaceImage(page, resourcePath, paperRect);
                    }


                case ReportElementType.Graph:
                    {
                        GraphData graph = elemData as GraphData;
                        Rect screenBounds = Rect.MinMaxRect(0, 0, PaperToScreen((int)paperRect.width), PaperToScreen((int)paperRect.height));
                        return PlaceImage(page, GraphToImage(graph, screenBounds), paperRect);
                    }

                case ReportElementType.BubbleInput:
                    {
                        string text = elemData as string;
                        // Config is either a plain font size or a pair of font size and hex
                        // background colour; any other shape falls through to the warning and
                        // places nothing.
                        if (elemConfig is double)
                        {
                            double dConfigFontSize = (double)elemConfig;
                            int configFontSize = Mathf.RoundToInt((float)dConfigFontSize);
                            return PlaceText(page, text, paperRect, PDF_FONT, configFontSize, predefinedAlignment.csCenter);
                        }
                        else if (elemConfig is JsonTuple<double, string>)
                        {
                            var configTuple = elemConfig as JsonTuple<double, string>;
                            int configFontSize = Mathf.RoundToInt((float)configTuple.First);
                            predefinedColor configBg = HexToPdfColor(configTuple.Second);
                            return PlaceText(page, text, paperRect, PDF_FONT, configFontSize, predefinedAlignment.csCenter, configBg);
                        }
                        break;
                    }

                case ReportElementType.RectangleShape:
                    {
                        string htmlColor = elemConfig as string;
                        // The shape is drawn as a circle whose diameter is the element width, and
                        // the radius is returned as its height.
                        return PlaceCircle(page, paperRect, htmlColor);
                    }
            }
            UnityEngine.Debug.LogWarningFormat("Unable to place {0} in PDF.", type);
            return 0;
        }

        int PlaceCircle(pdfPage page, Rect paperRect, string hexColor)
        {
            var pdfColor = HexToPdfColor(hexColor);

            int radius = Mathf.RoundToInt(paperRect.width / 2);
            page.drawCircle((int)paperRect.center.x, (int)paperRect.center.y, radius, pdfColor, pdfColor);
            return radius;
        }

        predefinedColor HexToPdfColor(string hexColor)
        {
            // A nine-character colour whose last two digits are "00" has zero alpha and maps to
            // transparent.
            if (hexColor.Length == 9 && hexColor.Substring(7) == "00")
            {
                return predefinedColor.csTransparent;
            }
            // Only the seven exact uppercase colours are recognised; any other value, including
            // lowercase, becomes black.
            switch (hexColor.SubstringSafe(0, 7))
            {
                case "#FFFFFF":
                    return predefinedColor.csWhite;

                case "#FF0000":
                    return predefinedColor.csRed;

                case "#00FF00":
                    return predefinedColor.csGreen;

                case "#0000FF":
                    return predefinedColor.csBlue;

                case "#FFFF00":
                    return predefinedColor.csYellow;

                case "#00FFFF":
                    return predefinedColor.csCyan;

                case "#000000":
                    return predefinedColor.csBlack;

                default:
                    return predefinedColor.csBlack;
            }
        }

        // PlaceText places provided text at paperRect position on the given PDF page
        // returns the actual height of placed text, in paper
        int PlaceText(pdfPage page, string text, Rect paperRect, predefinedFont font, int fontSize)
        {
            if (text == null || text.Length == 0) return 0;
                
            // The text starts 4 paper units above the top of the rect; its height is taken from
            // the second value the call returns.
            var res = page.addParagraph(text, (int)paperRect.xMin, (int)paperRect.yMax + 4, font, ScreenToPaper(fontSize), (int)paperRect.width);
            return res[1];
        }

        int PlaceText(pdfPage page, string text, Rect paperRect, predefinedFont font, int fontSize, predefinedAlignment align)
        {
            return PlaceText(page, text, paperRect, font, fontSize, align, predefinedColor.csBlack);
        }

        int PlaceText(pdfPage page, string text, Rect paperRect, predefinedFont font, int fontSize, predefinedAlignment align, predefinedColor strokeColor)
        {
            if (text == null || text.Length == 0) return 0;
            // The font size is not scaled here, so the text is raised by half the screen font size
            // in paper units.
            paperRect.y += fontSize / 2f;
            // When addParagraph throws because the text does not fit, the size drops by one and
            // the text moves down one unit; if no size fits, nothing is placed and 0 is returned.
            while(fontSize > 0)
            {
                try
                {
                    var res = page.addParagraph(text, (int)paperRect.xMin, (int)paperRect.yMax, font, ScreenToPaper(fontSize), (int)paperRect.width, fontSize, align, strokeColor);
                    return res[1];
                }
                catch (ArgumentOutOfRangeException)
                {
                    fontSize--;
                    paperRect.y--;
                }
            }

            return 0;
        }

        // PlaceImage places given image at the given location on the page
        int PlaceImage(pdfPage page, string resourcePath, Rect paperRect)
        {
            string spritesPrefix = "Sprites/";
            // Image paths are taken relative to the Resources Sprites folder, whether or not the
            // prefix is given.
            if(!resourcePath.StartsWith(spritesPrefix))
            {
                resourcePath = spritesPrefix + resourcePath;
            }
            var image = Resources.Load<Texture2D>(resourcePath);
            if(image == null)
            {
                Debug.LogWarningFormat("Image resource \"{0}\" not found.", resourcePath);
                return 0;
            }
            return PlaceImage(page, image, paperRect);
        }

        // PlaceImage places given image at the given location on the page
        int PlaceImage(pdfPage page, Texture2D image, Rect paperRect)
        {
            byte[] jpgImage = TextureToJpeg(image);
            int width = (int)paperRect.width;
            int height = (int)paperRect.height;
            int screen_x = (int)paperRect.xMin, screen_y = (int)paperRect.yMin;
            // The image is stretched to fill the rect, and the full rect height is returned
            // whatever the source aspect ratio.
            page.addImage(jpgImage, screen_x, screen_y, image.width, image.height, width, height);
            return height;
        }

        // TextureToJpeg converts Texture2D to JPEG file bytes
        byte[] TextureToJpeg(Texture2D image)
        {
            // JPEG has no alpha, so the pixels are first blended onto white to keep transparent
            // areas from turning dark.
            Texture2D pngImagePadlessAlpha = RemoveAlpha(image);
            return pngImagePadlessAlpha.EncodeToJPG(100);
        }

        Texture2D GraphToImage(GraphData data, Rect bounds)
        {
            // The export canvas is cleared before and after rendering, so each graph is grabbed
            // alone.
            CanvasExporter.CleanCanvas();

            GraphREV graph = ElementFactory.Create(ReportElementType.Graph) as GraphREV;
            MultiGraph mgraph = graph.GetGraph();
            RectTransform rt = mgraph.GetComponent<RectTransform>();
            data.ApplyTo(mgraph);
            CanvasExporter.PlaceInCanvas(rt, bounds);
            // The canvas layout has to be forced and the lines rebuilt in the same frame,
            // otherwise the grab would capture stale geometry.
            Canvas.ForceUpdateCanvases();
            mgraph.UpdateLines();
            Texture2D texture = CanvasExporter.GrabToTexture2D(bounds);
            CanvasExporter.CleanCanvas();

            return texture;
        }

        Texture2D RemoveAlpha(Texture2D texture)
        {
            Texture2D noObjTexture = new Texture2D(texture.width, texture.height);
            Color[] pixels =
                texture
                .GetPixels()
                .Select(
                    c => new Color(
                        RemoveAlpha(c.r, c.a), RemoveAlpha(c.g, c.a), RemoveAlpha(c.b, c.a)
                        ))
                .ToArray();

            noObjTexture.SetPixels(pixels);
            return noObjTexture;
        }

        float RemoveAlpha(float color, float alpha)
        {
            // Blends the channel over white: colour 0.2 at alpha 0.5 gives 0.6, and alpha 0 gives
            // pure white.
            return Mathf.Lerp(1, color, alpha);
        }
        
        // converting coords from component screen to paper location

        Rect ComponentRectToPaper(ComponentType.PlacedElement pe, Rect rect, int xOffset, int yOffset)
        {
            int x = xOffset + ScreenToPaper(rect.xMin);
            // Screen rects grow downward from the component top while PDF y grows upward, so y is
            // measured down from the top offset.
            int y = yOffset - ScreenToPaper(rect.yMax); // inverted
            int width = ScreenToPaper(rect.width);
            int height = ScreenToPaper(rect.height);
            return new Rect(x, y, width, height);
        }
        
        int ScreenToPaper(float screenPixels)
        {
            // Casting to int truncates: 25 screen pixels become 12 paper units.
            return (int)(screenPixels * UI_TO_PAPER_SCALE);
        }

        float PaperToScreen(int paperPixels)
        {
            return paperPixels * (1.0f / UI_TO_PAPER_SCALE);
        }
    }
}
