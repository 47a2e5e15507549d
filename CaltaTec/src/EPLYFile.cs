/*
 * Reads an ASCII PLY file into a single textured mesh. A header pass records element counts, the
 * column layout of vertex and material rows, and an optional texture file name. The same
 * StreamReader is then read onward for vertex rows, face rows and material rows, in that order.
 * Vertex columns other than x, y and z become named attributes whose min and max are widened while
 * reading. Face rows are triangulated and may carry per-corner texture coordinates, stored in one
 * UV slot per vertex. Positions and triangles are flattened and wrapped with the first material,
 * or a default one, into one node, and checked problems go into the errors list.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
namespace CaltaTec
{
    /// <summary>
    /// Keeps no state between calls; each ParseFile call builds its own dictionaries and result
    /// object, so one instance can parse several files in turn.
    /// </summary>
    public class EPLYFile : Model3DStructure.IModel3DParser
    {
        /// <summary>
        /// Describes one declared property. idx is its zero-based column within its element's rows,
        /// counted in header order, and type is the TypeCode that Convert.ChangeType uses to parse
        /// that column's text.
        /// </summary>
        public class PropertyInfo
        {
            public int idx;
            public TypeCode type;
            public PropertyInfo(int idx, TypeCode type)
            {
                this.idx = idx;
                this.type = type;
            }
        }
        /// <summary>
        /// ParseHeader finds these keywords with string.Contains on each line, so a line holding
        /// the phrase anywhere matches, not only a line that starts with it.
        /// </summary>
        public const string vertexInfo = "element vertex";
        public const string facesInfo = "element face";
        public const string materialInfo = "element material";
        public const string propertyInfo = "property";
        public const string headerInfoEnd = "end_header";
        public const string formatInfo = "format ascii";
        //Material properties
        public const string ambRed = "ambient_red";
        public const string ambGreen = "ambient_green";
        public const string ambBlue = "ambient_blue";
        public const string ambCoeff = "ambient_coeff";
        public const string ambPower = "ambient_power";

        /// <summary>
        /// ParseMaterials looks up material columns whose property name contains these diffuse,
        /// ambient and specular channel names; for each channel the first matching entry in
        /// enumeration order is used.
        /// </summary>
        public const string diffRed = "diffuse_red";
        public const string diffGreen = "diffuse_green";
        public const string diffBlue = "diffuse_blue";
        public const string diffCoeff = "diffuse_coeff";
        public const string diffPower = "diffuse_power";

        public const string specRed = "specular_red";
        public const string specGreen = "specular_green";
        public const string specBlue = "specular_blue";
        public const string specCoeff = "specular_coeff";
        public const string specPower = "specular_power";

        public const string red = "red";
        public const string green = "green";
        public const string blue = "blue";

        public const string opacity = "opacity";

        /// <summary>
        /// The texture is declared by a header comment line, and ParseHeader takes its third
        /// space-separated token as the file name, so a name containing spaces is cut at its first
        /// space.
        /// </summary>
        public const string texture = "comment TextureFile";
        public Model3DStructure.ParsedInfo ParseFile(
            string filePath)
        {
            var parsedInfo = new Model3DStructure.ParsedInfo();
            // These locals alias the lists held by parsedInfo, so adding to them fills the
            // returned result directly.
            var allNodes = parsedInfo.allNodes;
            var allMaterials = parsedInfo.allMaterials;
            var allAttributes = parsedInfo.allAttributes;
            var errors = parsedInfo.errors;
            var name = Path.GetFileNameWithoutExtension(filePath);
            // Both dictionaries start empty and are filled by ParseHeader: properties with vertex
            // columns and materialProperties with material columns, each keyed by property name.
            var properties = new Dictionary<string, PropertyInfo>();
            var materialProperties = new Dictionary<string, PropertyInfo>();
            using (StreamReader sr = new StreamReader(filePath))
            {
                // ParseHeader leaves the reader just past the header; the flag it returns is true
                // only when a "format ascii" line was seen, so binary files stop here with one
                // error.
                var textureAvailable = ParseHeader(
                    sr,
                    out int verticesAmount,
                    out int facesAmount,
                    out int materialsAmount,
                    out string textureName,
                    properties,
                    materialProperties);
                if (!textureAvailable)
                {
                    errors.Add($"Cannot load {filePath} because it is not in ASCII format.");
                    return parsedInfo;
                }
                string imgPath = null;
                if (textureName != null)
                {
                    // The texture path is resolved relative to the folder of the PLY file itself.
                    imgPath = Path.Combine(Path.GetDirectoryName(filePath), textureName);
                }
                // Every vertex column except x, y and z becomes an EAttribute in header order;
                // ParseVertices later reaches them by column index minus three, so this order has
                // to match the columns with x, y, z first.
                foreach (var p in properties.Keys)
                {
                    if (p != "x" && p != "y" && p != "z")
                    {
                        var dbType = EUtil.ConvertTypeCodeToDbType(properties[p].type);
                        var attribute = EAttribute.NewAttributeByTypeSize(p, dbType);
                        allAttributes.Add(attribute);
                    }
                }
                // The three parse calls below share one reader and consume lines in sequence, so
                // the file body must list vertex rows, then face rows, then material rows; a
                // different element order would feed rows to the wrong parser.
                var hasMaterials = materialProperties != null && materialProperties.Count > 0;
                //XYZ
                var vertices = ParseVertices(
                    sr,
                    properties,
                    verticesAmount,
                    allAttributes,
                    out Dictionary<string, List<double>> allProperties,
                    errors);
                //UV
                float[] uvs = imgPath != null ? new float[vertices.Count * 2] : new float[0];
                //Faces
                var faces = ParseFaces(
                    sr,
                    facesAmount,
                    vertices,
                    uvs,
                    errors);
                //Material
                var materials = hasMaterials ? ParseMaterials(
                    sr,
                    name,
                    materialProperties,
                    materialsAmount,
                    errors) : null;
                // Flattening gives three doubles per vertex and three indices per triangle, laid
                // out back to back.
                var verticesArray = ConvertVerticesToOneArray(vertices);
                var facesArray = ConvertFacesToOneArray(faces);
                // Only the first parsed material row is used; when there is none, a new material
                // is built from the default, and the texture path is then set on whichever one was
                // chosen.
                var material = materials != null && materials.Count > 0 && materials[0] != null ?
                    materials[0] : new Model3DStructure.EMaterial(Model3DStructure.Utilities.defaultMaterial);
                if (imgPath != null)
                {
                    material.TexPath = imgPath;
                }
                // uvs holds two floats per vertex when a texture was declared and is empty
                // otherwise; allProperties carries the per-vertex values of the extra columns,
                // keyed by property name.
                var mesh = new Model3DStructure.EMesh(
                    name,
                    verticesArray,
                    new float[0],
                    uvs,
                    facesArray,
                    new int[0],
                    new int[0],
                    material,
                    allProperties);
                var node = new Model3DStructure.ENode(name, mesh);
                // The chosen material is registered even when it is the default one, so
                // allMaterials always gains exactly one entry per successfully started parse.
                allMaterials.Add(material);
                allNodes.Add(node);
            }
            return parsedInfo;
        }
        /// <summary>
        /// Reads up to materialsAmount material rows and turns each into an EMaterial with diffuse,
        /// ambient and specular colours taken from the columns whose names match the channel
        /// constants.
        /// </summary>
        List<Model3DStructure.EMaterial> ParseMaterials(
            StreamReader sr,
            string name,
            Dictionary<string, PropertyInfo> matProperties,
            int materialsAmount,
            List<string> errors)
        {
            var matAmount = 0;
            string line;
            var propertyCount = matProperties.Count;
            // The capacity is only an initial hint; the list grows as rows are accepted.
            var materials = new List<Model3DStructure.EMaterial>(propertyCount);

            //Diffuse
            var dr = matProperties.Where(k => k.Key.Contains(diffRed)).FirstOrDefault();
            var dg = matProperties.Where(k => k.Key.Contains(diffGreen)).FirstOrDefault();
            var db = matProperties.Where(k => k.Key.Contains(diffBlue)).FirstOrDefault();

            //Ambient
            var ar = matProperties.Where(k => k.Key.Contains(ambRed)).FirstOrDefault();
            var ag = matProperties.Where(k => k.Key.Contains(ambGreen)).FirstOrDefault();
            var ab = matProperties.Where(k => k.Key.Contains(ambBlue)).FirstOrDefault();

            //Specular
            var sr2 = matProperties.Where(k => k.Key.Contains(specRed)).FirstOrDefault();
            var sg = matProperties.Where(k => k.Key.Contains(specGreen)).FirstOrDefault();
            var sb = matProperties.Where(k => k.Key.Contains(specBlue)).FirstOrDefault();

            // An index of -1 marks a channel with no column; since column indexes are never
            // negative, such a channel never matches in the row loop and keeps its default.
            int drIdx = -1;
            int dgIdx = -1;
            int dbIdx = -1;

            int arIdx = -1;
            int agIdx = -1;
            int abIdx = -1;

            int srIdx = -1;
            int sgIdx = -1;
            int sbIdx = -1;

            // FirstOrDefault on a dictionary yields a default KeyValuePair whose Value is null
            // when no key matched, which is what these checks detect.
            if (dr.Value != null)
                drIdx = dr.Value.idx;

            if (dg.Value != null)
                dgIdx = dg.Value.idx;

            if (db.Value != null)
                dbIdx = db.Value.idx;

            if (ar.Value != null)
                arIdx = ar.Value.idx;

            if (ag.Value != null)
                agIdx = ag.Value.idx;

            if (ab.Value != null)
                abIdx = ab.Value.idx;

            if (sr2.Value != null)
                srIdx = sr2.Value.idx;

            if (sg.Value != null)
                sgIdx = sg.Value.idx;

            if (sb.Value != null)
                sbIdx = sb.Value.idx;

            // Stops after materialsAmount accepted rows or at end of file; blank lines and rows
            // whose token count differs from the declared column count are skipped without being
            // counted.
            while (matAmount != materialsAmount && (line = sr.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    line = line.Trim();
                    var arr = line.Split(' ');
                    // With five declared columns, "255 128 0 1 1" is accepted while "255 128 0" is
                    // ignored.
                    if (arr.Length == propertyCount)
                    {
                        // Every channel starts at 1, so a missing colour column leaves that
                        // channel at full intensity; alpha always stays 1 and shininess is always
                        // 0 here.
                        var diffuse = new float[] { 1, 1, 1, 1 };
                        var ambient = new float[] { 1, 1, 1, 1 };
                        var spec = new float[] { 1, 1, 1, 1 };//4th unknown value is used for Specular highlight. By default it is 1.0f
                        var shininess = 0;

                        for (int i = 0; i < arr.Length; i++)
                        {
                            var val = arr[i];
                            if (i == drIdx)
                            {
                                // Text is first parsed as the column's declared type, which throws
                                // FormatException or OverflowException when it does not fit, for
                                // example "300" in a Byte column; the result is then scaled by
                                // GetFloatValue.
                                var converted = Convert.ChangeType(val, dr.Value.type, CultureInfo.InvariantCulture);
                                diffuse[0] = GetFloatValue(converted);
                            }
                            else if (i == dgIdx)
                            {
                                var converted = Convert.ChangeType(val, dg.Value.type, CultureInfo.InvariantCulture);
                                diffuse[1] = GetFloatValue(converted);
                            }
                            else if (i == dbIdx)
                            {
                                var converted = Convert.ChangeType(val, db.Value.type, CultureInfo.InvariantCulture);
                                diffuse[2] = GetFloatValue(converted);
                            }
                            else if (i == srIdx)
                            {
                                var converted = Convert.ChangeType(val, sr2.Value.type, CultureInfo.InvariantCulture);
                                spec[0] = GetFloatValue(converted);
                            }
                            else if (i == sgIdx)
                            {
                                var converted = Convert.ChangeType(val, sg.Value.type, CultureInfo.InvariantCulture);
                                spec[1] = GetFloatValue(converted);
                            }
                            else if (i == sbIdx)
                            {
                                var converted = Convert.ChangeType(val, sb.Value.type, CultureInfo.InvariantCulture);
                                spec[2] = GetFloatValue(converted);
                            }
                            else if (i == arIdx)
                            {
                                var converted = Convert.ChangeType(val, ar.Value.type, CultureInfo.InvariantCulture);
                                ambient[0] = GetFloatValue(converted);
                            }
                            else if (i == agIdx)
                            {
                                var converted = Convert.ChangeType(val, ag.Value.type, CultureInfo.InvariantCulture);
                                ambient[1] = GetFloatValue(converted);
                            }
                            else if (i == abIdx)
                            {
                                var converted = Convert.ChangeType(val, ab.Value.type, CultureInfo.InvariantCulture);
                                ambient[2] = GetFloatValue(converted);
                            }
                        }
                        materials.Add(new Model3DStructure.EMaterial(
                            Model3DStructure.Utilities.defaultMaterial,
                            shininess,
                            ambient,
                            diffuse,
                            spec,
                            null,
                            null,
                            null));
                        matAmount++;
                    }
                }
            }
            return materials;
        }
        /// <summary>
        /// Values above 1 are read as 0-255 channel values and scaled: 128 becomes about 0.502 and
        /// 255 becomes 1.0, while 0.4 passes unchanged. Values are not clamped, so negatives and
        /// values above 255 stay outside the 0-1 range.
        /// </summary>
        float GetFloatValue(object value)
        {
            var converted = Convert.ToSingle(value, CultureInfo.InvariantCulture);
            converted = converted > 1 ? converted / 255.0f : converted; // Try to convert it to 0-1 range cause <0,1> is required in Diffuse
            return converted;
        }
        /// <summary>
        /// Packs the vertices as x0,y0,z0,x1,y1,z1 and so on into one array.
        /// </summary>
        double[] ConvertVerticesToOneArray(List<double[]> vertices)
        {
            var array = new double[vertices.Count * 3];
            for (int i = 0; i < vertices.Count; i++)
            {
                var xyz = vertices[i];
                // BlockCopy works in bytes: vertex 2 is copied as 24 bytes starting at byte 48,
                // which fills slots 6 to 8. Each entry may hold at most three values or the copy
                // runs past its slot range; ParseVertices always builds three-element entries.
                System.Buffer.BlockCopy(xyz, 0, array, i * 3 * sizeof(double), xyz.Length * sizeof(double));
            }
            return array;
        }
        uint[] ConvertFacesToOneArray(List<uint[]> faces)
        {
            // Three slots per entry assumes each entry is one triangle; an entry with more indices
            // would make BlockCopy throw ArgumentException when it reaches the end of the array.
            var array = new uint[faces.Count * 3];
            for (int i = 0; i < faces.Count; i++)
            {
                var points = faces[i];
                Buffer.BlockCopy(points, 0, array, i * 3 * sizeof(uint), points.Length * sizeof(uint));
            }
            return array;
        }
        //Parses vertices XYZ + attribtues + also compute attribtues EAttribute instance
        List<double[]> ParseVertices(
            StreamReader sr,
            Dictionary<string, PropertyInfo> properties,
            int verticesAmount,
            List<EAttribute> allAttributes,
            out Dictionary<string, List<double>> allProperties,
            List<string> errors)
        {
            var propertyCount = properties.Count;
            var xS = new List<double>();
            var yS = new List<double>();
            var zS = new List<double>();
            // One list per extra column is created lazily on its first value, so each list ends
            // with one value per accepted vertex row.
            allProperties = new Dictionary<string, List<double>>(propertyCount - 3);
            int parsedVertAmount = 0;

            int xIdx2 = -1;
            int yIdx2 = -1;
            int zIdx2 = -1;

            // Coordinates are looked up by the exact names x, y and z; their column positions may
            // vary.
            if (properties.TryGetValue("x", out PropertyInfo xInfo))
            {
                xIdx2 = xInfo.idx;
            }
            if (properties.TryGetValue("y", out PropertyInfo yInfo))
            {
                yIdx2 = yInfo.idx;
            }
            if (properties.TryGetValue("z", out PropertyInfo zInfo))
            {
                zIdx2 = zInfo.idx;
            }

            // Without all three coordinates, an error is added and an empty list is returned, but
            // the caller still goes on to read face and material rows from the current reader
            // position.
            if (xIdx2 == -1 || yIdx2 == -1 || zIdx2 == -1)
            {
                errors.Add("Failed to load correct PLY file because could not found x, y, z properties");
                return new List<double[]>(0);
            }
            if (verticesAmount < 0)
            {
                errors.Add("Failed to load correct PLY file because the vertex count is negative");
                return new List<double[]>(0);
            }
            string line;
            // Like the material loop, rows with a token count different from the declared column
            // count are skipped and not counted toward verticesAmount.
            while (parsedVertAmount != verticesAmount && (line = sr.ReadLine()) != null)//Parse vertices
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    line = line.Trim();
                    var vArr = line.Split(' ');
                    if (vArr.Length == propertyCount)
                    {
                        for (int i = 0; i < vArr.Length; i++)
                        {
                            var val = vArr[i];
                            if (i == xIdx2)
                            {
                                var converted = Convert.ChangeType(val, xInfo.type, CultureInfo.InvariantCulture);
                                xS.Add(Convert.ToDouble(converted));
                            }
                            else if (i == yIdx2)
                            {
                                var converted = Convert.ChangeType(val, yInfo.type, CultureInfo.InvariantCulture);
                                yS.Add(Convert.ToDouble(converted));
                            }
                            else if (i == zIdx2)
                            {
                                var converted = Convert.ChangeType(val, zInfo.type, CultureInfo.InvariantCulture);
                                zS.Add(Convert.ToDouble(converted));
                            }
                            else
                            {
                                // The name and type of an extra column come from the i-th entry in
                                // the dictionary's enumeration order, which is expected to follow
                                // the header order in which ParseHeader added the entries.
                                var keyVal = properties.ElementAt(i);
                                var converted = Convert.ChangeType(val, keyVal.Value.type, CultureInfo.InvariantCulture);
                                var convertedDouble = Convert.ToDouble(converted);
                                // Widens the running min and max of the attribute for this column
                                // before the value is stored.
                                SetEAttributeInfo(allAttributes, i, convertedDouble);

                                var key = keyVal.Key;
                                if (!allProperties.ContainsKey(key))
                                {
                                    allProperties[key] = new List<double>();
                                }
                                allProperties[key].Add(convertedDouble);

                            }
                        }
                        parsedVertAmount++;
                    }
                }
            }
            // Zips the three coordinate lists back into one three-element array per accepted row.
            var returnList = new List<double[]>(parsedVertAmount);
            for (int i = 0; i < parsedVertAmount; i++)
            {
                returnList.Add(new double[] { xS[i], yS[i], zS[i] });
            }
            return returnList;
        }
        /// <summary>
        /// Maps column i to attribute slot i - 3, which is correct only when x, y and z are columns
        /// 0 to 2; for example, nx in column 3 updates attribute 0. It edits the attribute objects
        /// that ParseFile placed in the shared list.
        /// </summary>
        static void SetEAttributeInfo(List<EAttribute> allAttributes, int i, object value)
        {
            var attributePos = i - 3; // first three properties are XYZ
            var convertedDouble = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (allAttributes[attributePos].min > convertedDouble)//Adjust min and max value
            {
                allAttributes[attributePos].min = convertedDouble;
            }
            if (allAttributes[attributePos].max < convertedDouble)
            {
                allAttributes[attributePos].max = convertedDouble;
            }
        }
        /// <summary>
        /// Reads facesAmount polygon rows, attaches any per-corner texture coordinates to their
        /// vertices, and returns the triangles produced by triangulating each polygon.
        /// </summary>
        List<uint[]> ParseFaces(StreamReader sr, int facesAmount, List<double[]> vertices, float[] uvs, List<string> errors)
        {
            var parsedFaces = 0;
            string line;
            // The first UV seen for a vertex wins, since uvs has one slot per vertex; later faces
            // that share the vertex with other coordinates do not overwrite it.
            HashSet<uint> visitedUVs = new HashSet<uint>();// visited UV indixes
            List<uint[]> faces = new List<uint[]>();
            while (parsedFaces != facesAmount && (line = sr.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    line = line.Trim();
                    var fArr = line.Split(' ');
                    // A usable row needs at least a corner count plus three indices; shorter rows
                    // are ignored and not counted.
                    if (fArr.Length >= 4)
                    {
                        if (!int.TryParse(fArr[0], out int facesInPolygon))
                        {
                            errors.Add("PLY file has broken format because where face indexes are written, it does not start with a numeric value");
                            return faces;
                        }
                        var inPolygon = new List<uint>();
                        int fIdx;
                        // Index tokens that fail to parse are dropped, so the polygon can end up
                        // with fewer corners than its count says.
                        for (fIdx = 0; fIdx < facesInPolygon; fIdx++)
                        {
                            if (uint.TryParse(fArr[fIdx + 1], out uint idx))
                            {
                                inPolygon.Add(idx);
                            }
                        }
                        // After the loop fIdx equals the corner count n; the increment moves it to
                        // token n + 1, the first token after the indices, which holds the texcoord
                        // list length when present.
                        fIdx++;//get past the number of faces index

                        //property list uchar uint vertex_indices
                        //property list uchar float texcoord //
                        if (fIdx < fArr.Length)
                        {
                            uint uvAmount;
                            uint.TryParse(fArr[fIdx], out uvAmount);
                            fIdx++;
                            // start, which is n + 2, is the first u value. For "3 0 1 2 6 .1 .2 .3
                            // .4 .5 .6", start is 5 and the pairs at tokens 5, 7 and 9 belong to
                            // corners 0, 1 and 2.
                            int start = facesInPolygon + 2;

                            // uvAmount counts floats, two per corner, so the loop covers uvAmount
                            // tokens from start and stops early if a row ends without a full pair.
                            for (; fIdx < start + uvAmount && fIdx + 1 < fArr.Length; fIdx += 2)
                            {
                                float.TryParse(fArr[fIdx], NumberStyles.Float, CultureInfo.InvariantCulture, out float u);
                                float.TryParse(fArr[fIdx + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v);
                                int facePos = (fIdx - start) / 2;
                                if (facePos >= inPolygon.Count)
                                    break;
                                uint uvToCheck = inPolygon[facePos];
                                // The bounds check means nothing is written when no texture was
                                // declared, because uvs is then empty, and it drops indexes beyond
                                // the vertex count.
                                if (uvToCheck * 2 + 1 < uvs.Length && visitedUVs.Add(uvToCheck))//If it is a new uv coordinate then put them
                                {
                                    uvs[uvToCheck * 2] = u;
                                    uvs[uvToCheck * 2 + 1] = v;
                                }
                            }
                        }
                        // One polygon row can yield several triangles, but parsedFaces counts
                        // rows, matching the face count declared in the header.
                        var triangulated = Model3DStructure.Utilities.TriangulateFaces(inPolygon, vertices);
                        faces.AddRange(triangulated);
                        parsedFaces++;
                    }
                }
            }
            return faces;
        }
        /// <summary>
        /// Reads header lines up to end_header, filling the two caller-supplied dictionaries and
        /// the counts; counts stay 0 when missing or unparsable. It returns true only when the
        /// format line names ASCII.
        /// </summary>
        public static bool ParseHeader(StreamReader sr, out int verticesAmount,
             out int facesAmount, out int materialsAmount, out string textureName,
                 Dictionary<string, PropertyInfo> properties,
                 Dictionary<string, PropertyInfo> materialProperties)
        {
            textureName = null;
            bool asciiAvailable = false;
            string line;
            int idx = 0;
            int matIdx = 0;
            verticesAmount = 0;
            facesAmount = 0;
            materialsAmount = 0;
            // The loop condition compares the untrimmed line exactly, so an indented or padded
            // end_header marker is caught by the trimmed Contains check at the bottom instead.
            while ((line = sr.ReadLine()) != null && line != headerInfoEnd)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    line = line.Trim();
                    // These checks are separate ifs and not else-ifs because the property loops
                    // below read one line too far and leave it in line; that line, for example
                    // "element face 12", must still reach the later branches in the same pass.
                    if (line.Contains(formatInfo))
                    {
                        asciiAvailable = true;
                    }
                    if (line.Contains(vertexInfo))//Element - vertex
                    {
                        var arr = line.Split(' ');
                        // continue skips every remaining check for this line.
                        if (arr.Length < 3)
                            continue;
                        int.TryParse(arr[2], out verticesAmount);
                        // Takes each following line containing "property" as the next vertex
                        // column, skipping those with fewer than three tokens. A repeated property
                        // name makes Dictionary.Add throw ArgumentException.
                        while ((line = sr.ReadLine()) != null && line.Contains(propertyInfo))
                        {
                            line = line.Trim();
                            arr = line.Split(' ');
                            if (arr.Length >= 3)
                            {
                                properties.Add(arr[2], new PropertyInfo(idx++, EUtil.GetType(arr[1])));
                            }
                        }
                    }
                    // Only the face count is read here; face property lines then pass through the
                    // outer loop matching nothing, and ParseFaces assumes an index list first and
                    // an optional texcoord list after it.
                    if (line.Contains(facesInfo))//Element - face
                    {
                        var arr = line.Split(' ');
                        if (arr.Length < 3)
                            continue;
                        int.TryParse(arr[2], out facesAmount);
                    }
                    // Material columns follow the same pattern with their own counter, so material
                    // column indexes also start at 0.
                    if (line.Contains(materialInfo))
                    {
                        var arr = line.Split(' ');
                        if (arr.Length < 3)
                            continue;
                        int.TryParse(arr[2], out materialsAmount);
                        while ((line = sr.ReadLine()) != null && line.Contains(propertyInfo))
                        {
                            line = line.Trim();
                            arr = line.Split(' ');
                            if (arr.Length >= 3)
                            {
                                materialProperties.Add(arr[2], new PropertyInfo(matIdx++, EUtil.GetType(arr[1])));
                            }
                        }
                    }
                    if (line.Contains(texture))
                    {
                        var arr = line.Split(' ');
                        if (arr.Length < 3)
                            continue;
                        // Only the last texture comment in the header takes effect, since each
                        // match overwrites the name.
                        textureName = arr[2];
                    }
                    if (line.Contains(headerInfoEnd))
                    {
                        break;
                    }
                }
            }
            // The counts and dictionaries are returned through the out parameters and the filled
            // dictionaries, whatever the format turned out to be.
            return asciiAvailable;
        }
    }
}
