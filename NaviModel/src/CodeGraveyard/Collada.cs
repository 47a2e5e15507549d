/*
 * Adds a drop option that loads dropped .dae files as Collada objects. getDropOptions collects the
 * files whose lower-cased name ends in .dae. If there are any and the LoadCollada feature check
 * passes, it adds a single AddColladaOption holding all of them. Running that option creates one
 * Collada per file, loads it and adds it to the project. Load reads the file as an XML document
 * and attaches it as an NMXMLSelectable child.
 */
using static NaviModel.DropGeneration2_jek;
using System;
using SelroNor;
using System.Xml;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel.CodeGraveyard
{
    class Collada : ETopping
    {
        internal static void getDropOptions(string[] vFiles, List<DropOption> options)
        {
            if (vFiles == null || vFiles.Length == 0)
                return;

            var colladaFiles = new List<string>();
            foreach (var fn in vFiles)
            {
                if (fn.ToLower().EndsWith(".dae"))
                {
                    colladaFiles.Add(fn);
                }
            }

            if (colladaFiles.Count == 0)
            {
                return;
            }
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadCollada))
            {
                return;
            }

            var addColladaFiles = new AddColladaOption();
            addColladaFiles.files = colladaFiles;
            options.Add(addColladaFiles);
        }

        class AddColladaOption : DropOption
        {
            public List<string> files;
            /// <summary>
            /// Load's return value is not checked. An exception from reading the XML leaves this
            /// loop, so the remaining files are not loaded.
            /// </summary>
            public override void executeOption()
            {
                foreach (var file in files)
                {
                    var cl = new Collada();
                    cl.selFileInfo.filepath = file;
                    cl.Load();
                    cl.addToProject();
                }
            }

            public override string getDescription()
            {
                return "Load Collada";
            }
        }

        protected override bool Load()
        {
            var doc = new XmlDocument();
            doc.Load(selFileInfo.filepath);
            AddChild(new NMXMLSelectable(doc), true);
            return true;
        }
    }
}
