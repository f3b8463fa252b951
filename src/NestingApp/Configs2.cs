/*
 * Persists the nesting options to a settings.xml file under the user's roaming application-data
 * folder and restores them. Most values are not kept on the instance but in static state on
 * DxfParser, Background and SvgNest.Config, so LoadSettings changes options for every user of
 * those classes, while copyOriginals, gsnesting_layer, color, colorD and ilang stay on this
 * object. The constructor only computes paths. LoadSettings does nothing until SaveSettings has
 * written the file, and SaveSettings creates the folder on first use. Both methods share one flat
 * format: a root element holding one setting element per option, with name and value attributes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using DeepNestLib;
using GrxCAD.ApplicationServices;
using GrxCAD.EditorInput;
using GrxCAD.Runtime;
using Utils;

namespace NestingApp
{
    public class Configs2
    {
        /// <summary>
        /// Layer name kept with the settings; it keeps this default when the file has no
        /// gsnesting_layer entry.
        /// </summary>
        public string gsnesting_layer = "GSNesting_Details";

        /// <summary>
        /// Default colours, replaced by LoadSettings and stored by SaveSettings in HTML colour
        /// notation via ColorTranslator.
        /// </summary>
        public Color color = Color.LightCoral;
        public Color colorD = Color.LightYellow;

        public bool copyOriginals = true;
        /// <summary>
        /// Set in the constructor; SaveSettings creates this directory if it does not exist.
        /// </summary>
        public string appDataFolder;
        /// <summary>
        /// Language code string, stored and loaded as-is with no validation.
        /// </summary>
        public string ilang = "en";

        /// <summary>
        /// Full path of the settings file, fixed at construction and shared by load and save.
        /// </summary>
        string file_name_settings;
        public Configs2()
        {
            
            appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GSNesting");
            file_name_settings = Path.Combine(appDataFolder, "settings.xml");
        }
        public void LoadSettings()
        {
            // Without a saved file, the defaults above and the current static configuration stay
            // untouched.
            if (!File.Exists(file_name_settings))
                return;

            // A malformed file throws here. A parse failure further down throws after earlier
            // settings have already been applied, so a file can end up only partly loaded.
            XDocument doc = XDocument.Load(file_name_settings);

            // get configs
            foreach (XElement ele in doc.Descendants("setting"))
            {
                // Every setting element must carry name and value attributes. Names not matched
                // below are ignored, and if a name appears twice the later element wins.
                switch (ele.Attribute("name").Value)
                {
                    case "closingThreshold":
                        // Commas become dots before parsing with the invariant culture, because
                        // SaveSettings writes with the current culture. A machine with comma
                        // decimals saves 0.5 as "0,5", which becomes "0.5" and parses back to 0.5
                        // on any machine.
                        DxfParser.ClosingThreshold = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "removeThreshold":
                        DxfParser.RemoveThreshold = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "internalMode":
                        // bool.Parse accepts the "True"/"False" text written by bool.ToString in
                        // SaveSettings, ignoring case.
                        Background.UseExternalDll = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "PlacementTypeEnum":
                        // Mirrors SaveSettings: "gravi" gives GRAVITY and "squ" gives SQUARE. Any
                        // other text, including "box" and the empty string written for an
                        // unrecognised type, falls back to BOX.
                        if (ele.Attribute("value").Value == "gravi")
                            SvgNest.Config.placementType = PlacementTypeEnum.GRAVITY;
                        else if (ele.Attribute("value").Value == "squ")
                            SvgNest.Config.placementType = PlacementTypeEnum.SQUARE;
                        else
                            SvgNest.Config.placementType = PlacementTypeEnum.BOX;
                        break;
                    case "scale":
                        SvgNest.Config.scale = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "clipperScale":
                        SvgNest.Config.clipperScale = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "exploreConcave":
                        SvgNest.Config.exploreConcave = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "mutationRate":
                        // Integers are parsed with the current culture, matching how SaveSettings
                        // formats them.
                        SvgNest.Config.mutationRate = int.Parse(ele.Attribute("value").Value);
                        break;
                    case "populationSize":
                        SvgNest.Config.populationSize = int.Parse(ele.Attribute("value").Value);
                        break;
                    case "spacing":
                        // spacing and sheetSpacing are float, parsed with the same comma
                        // normalisation as the double values.
                        SvgNest.Config.spacing = float.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "sheetSpacing":
                        SvgNest.Config.sheetSpacing = float.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "rotations":
                        SvgNest.Config.rotations = int.Parse(ele.Attribute("value").Value);
                        break;
                    case "curveTolerance":
                        SvgNest.Config.curveTolerance = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "useHoles":
                        SvgNest.Config.useHoles = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "timeRatio":
                        SvgNest.Config.timeRatio = double.Parse(ele.Attribute("value").Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "mergeLines":
                        SvgNest.Config.mergeLines = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "simplify":
                        SvgNest.Config.simplify = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "clipByHull":
                        SvgNest.Config.clipByHull = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "clipByRects":
                        SvgNest.Config.clipByRects = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "copyOriginals":
                        copyOriginals = bool.Parse(ele.Attribute("value").Value);
                        break;
                    case "gsnesting_layer":
                        gsnesting_layer = ele.Attribute("value").Value;
                        break;
                    case "color":
                        // FromHtml reads the text produced by ColorTranslator.ToHtml in
                        // SaveSettings, such as a #RRGGBB value or a colour name.
                        color = ColorTranslator.FromHtml( ele.Attribute("value").Value);
                        break;
                    case "colorD":
                        colorD = ColorTranslator.FromHtml(ele.Attribute("value").Value);
                        break;
                    case "ilang":
                        ilang = ele.Attribute("value").Value;
                        break;
                }
            }
        }
        /// <summary>
        /// Writes the current static and instance values into a new document and overwrites the
        /// file, so settings present in an older file but not written here are dropped.
        /// </summary>
        public void SaveSettings()
        {
            XDocument doc = new XDocument();
            XElement docEle = new XElement("root");

            // Numbers use ToString with the current culture; LoadSettings undoes a comma decimal
            // separator.
            docEle.Add(new XElement("setting", new XAttribute("name", "closingThreshold"), new XAttribute("value", DxfParser.ClosingThreshold.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "removeThreshold"), new XAttribute("value", DxfParser.RemoveThreshold.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "internalMode"), new XAttribute("value", Background.UseExternalDll.ToString())));

            string placementType;
            // Inverse of the mapping in LoadSettings; an enum value other than these three is
            // written as an empty string, which loads back as BOX.
            if (SvgNest.Config.placementType == PlacementTypeEnum.GRAVITY)
                placementType = "gravi";
            else if (SvgNest.Config.placementType == PlacementTypeEnum.BOX)
                placementType = "box";
            else if (SvgNest.Config.placementType == PlacementTypeEnum.SQUARE)
                placementType = "squ";
            else
                placementType = "";


            docEle.Add(new XElement("setting",
                new XAttribute("name", "PlacementTypeEnum"), new XAttribute("value", placementType)));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "scale"), new XAttribute("value", SvgNest.Config.scale.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "clipperScale"), new XAttribute("value", SvgNest.Config.clipperScale.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "exploreConcave"), new XAttribute("value", SvgNest.Config.exploreConcave.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "mutationRate"), new XAttribute("value", SvgNest.Config.mutationRate.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "populationSize"), new XAttribute("value", SvgNest.Config.populationSize.ToString())));

            docEle.Add(new XElement("setting",
                new XAttribute("name", "spacing"), new XAttribute("value", SvgNest.Config.spacing.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "sheetSpacing"), new XAttribute("value", SvgNest.Config.sheetSpacing.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "rotations"), new XAttribute("value", SvgNest.Config.rotations.ToString())));

            docEle.Add(new XElement("setting",
                new XAttribute("name", "curveTolerance"), new XAttribute("value", SvgNest.Config.curveTolerance.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "useHoles"), new XAttribute("value", SvgNest.Config.useHoles.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "timeRatio"), new XAttribute("value", SvgNest.Config.timeRatio.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "mergeLines"), new XAttribute("value", SvgNest.Config.mergeLines.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "simplify"), new XAttribute("value", SvgNest.Config.simplify.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "clipByHull"), new XAttribute("value", SvgNest.Config.clipByHull.ToString())));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "clipByRects"), new XAttribute("value", SvgNest.Config.clipByRects.ToString())));

            docEle.Add(new XElement("setting",
                new XAttribute("name", "copyOriginals"), new XAttribute("value", copyOriginals.ToString())));

            docEle.Add(new XElement("setting",
                new XAttribute("name", "gsnesting_layer"), new XAttribute("value", gsnesting_layer)));


            docEle.Add(new XElement("setting",
                new XAttribute("name", "color"), new XAttribute("value", ColorTranslator.ToHtml(color)))) ;
            docEle.Add(new XElement("setting",
                new XAttribute("name", "colorD"), new XAttribute("value", ColorTranslator.ToHtml(colorD))));
            docEle.Add(new XElement("setting",
                new XAttribute("name", "ilang"), new XAttribute("value", ilang)));


            doc.Add(docEle);


            // The folder is created only here, so saving works on first run before any file
            // exists.
            if (!Directory.Exists(appDataFolder))
                Directory.CreateDirectory(appDataFolder);


            // XDocument.Save replaces any existing file at this path.
            doc.Save(file_name_settings);
        }
    }
}
