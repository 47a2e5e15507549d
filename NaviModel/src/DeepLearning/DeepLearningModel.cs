/*
 * Represents one model published by a deep learning server connection as an item in the data model
 * tree. Update fetches the model's JSON description and copies it into the public fields, which
 * the property grid, the context menu and the inference wrappers then read. Inference posts an
 * image to the model path joined to a signature with ':'. Configuration, upload and deletion run
 * as commands queued on CmdManager, and they route message boxes and refreshes through MF_Invoke
 * or MF_BeginInvoke. Static helpers search the data model for models whose parent connection
 * reports Ready.
 */
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using static NaviModel.GlobalSingleton;

namespace NaviModel.DeepLearning
{

    /// <summary>
    /// OptOut includes every public field and property unless it is excluded, so Update's
    /// PopulateObject fills members whose names match the API JSON keys.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DeepLearningModel : ENMSelectable
	{
		/// <summary>
		/// Carries every HTTP call this model makes. It is set once in the constructor.
		/// </summary>
		private readonly DeepLearningConnection _connection;

		#region Data

		// Fields retrieved from API
		public readonly string ModelPath;
        /// <summary>
        /// Hides the base Name and reads and writes EModel.Name, so a "name" value populated from
        /// the API lands on EModel.
        /// </summary>
        new public string Name { get { return EModel.Name; } set { EModel.Name = value; } }
        public string Description;
        public List<string> Signatures;
        /// <summary>
        /// Height then width, as the grid label shows; it is sent to the server only when it holds
        /// exactly two entries.
        /// </summary>
        public List<int> InputImageResolution;
		public string LatestUpdate;
		public string ClassTree;
        /// <summary>
        /// Version numbers present on the server. Upload uses them to pick a free number, and the
        /// grid builds its version list from them.
        /// </summary>
        public List<int> VersionsAvailable;
		public string VersionDate;

		/// <summary>
		/// Gates grid editing, deletion through canBeDeleted, and the upload context menu item.
		/// </summary>
		public bool Configurable;

		// Fields whose value may change parameter values on API
		public int Version = 1;
		public double EventingSpatialInterval = 0.5;
		public int EventingFilterWindowSize = 5;

		// Fields who must have set values on API
		public int VersionSpecified = -1;		// Set to use latest available version in choosing the active version. ONLY this specific value should be use to choose the latest version.
        /// <summary>
        /// Sent to the server with every configuration push.
        /// </summary>
        public string Author = "ALVETRO A/S";

		/// <summary>
		/// Display text bound by name to the version list in the grid; on change it is mapped back
		/// to a number through the label dictionary.
		/// </summary>
		private string _VersionSpecifiedLabel;
		/// <summary>
		/// Editable grid text that OnInputImageResolutionChanged parses back into
		/// InputImageResolution.
		/// </summary>
		private string _InputImageResolutionLabel;
		#endregion

		/// <summary>
		/// Only the path and the connection are set here; all API fields keep their defaults until
		/// Update runs.
		/// </summary>
		public DeepLearningModel(DeepLearningConnection connection, string apiModelPath)
		{
			ModelPath = apiModelPath;
			_connection = connection;
		}

		/// <summary>
		/// Blocks on a GET of ModelPath and writes the JSON into this object. An
		/// ArgumentNullException still returns true but skips class-tree derivation and Refresh,
		/// and any other exception returns false.
		/// </summary>
		public bool Update()
		{
			try
			{
                string apiResults = _connection.GetAsync<string>(ModelPath).Result;
				// Replace makes repeated Update calls swap in new lists such as Signatures and
				// VersionsAvailable instead of appending to the existing ones.
				var deserializationSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
				JsonConvert.PopulateObject(apiResults, this, deserializationSettings);
				// A class tree is derived by test inference only when the server sent none and the
				// model offers classification; a failure stores an empty string, so the next
				// Update tries again.
				if (ClassTree == null || ClassTree == "") {
					if (Signatures.Contains("classification")) {
						try { ClassTree = GetFlatClassTreeFromInference(); }
						catch { ClassTree = ""; }
					}
				}
                Refresh();
                return true;
            }
            catch (ArgumentNullException)
            {
                return true;
            }
            catch (Exception)
			{
				return false;
			}
		}

		#region General API calls and utilities

		private string GetApiUrl()
		{
			return ModelPath;
		}

		/// <summary>
		/// Adds the delimiter only when ModelPath does not already end with it: "m/x" with
		/// "classification" and ':' gives "m/x:classification", and "m/x" with "3" and '/' gives
		/// "m/x/3". ModelPath must not be empty, because its last character is read.
		/// </summary>
		private string GetApiUrl(string part, char delimiter='/')
		{
            return (ModelPath[ModelPath.Length - 1] == delimiter ? ModelPath : ModelPath + delimiter) + part;
		}

		/// <summary>
		/// A null Signatures list counts as no signature.
		/// </summary>
		public bool HasSignature(string signature) { return Signatures?.Contains(signature) ?? false; }
		
		/// <summary>
		/// The signature may carry a ":parameter" suffix, and only the part before the first colon
		/// is checked: "sss_targets:json" is checked as "sss_targets". The switch below matches the
		/// full string, so a supported base with no matching case, such as a bare "sss_targets",
		/// does nothing after the file is chosen.
		/// </summary>
		public async void TestInfer(string signature)
		{
			string baseSignature = signature.Split(':')[0];
			if (!HasSignature(baseSignature))
			{
                EMessageBox.ShowError("Signature '" + signature + "' is not supported by this DeepLearningModel", StdUiCaption);
				return;
			}
			else if (!SupportedSignatureNames.Contains(baseSignature))
			{
                EMessageBox.ShowError("Signature '" + signature + "' is supported by this DeepLearningModel but not in this current version of NaviModel", StdUiCaption);
				return;
			}
			// read file
			OpenFileDialog ofd = new OpenFileDialog { Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png" };
			if (ofd.ShowDialog() != DialogResult.OK) { return; }
			Stream imgStream = ofd.OpenFile();

			switch (signature)
			{
				case "classification":
                    EMessageBox.Show("Results:\n" + (await InferClassification(imgStream, "classification")), EModel.Name+":"+signature);
					break;
				case "segmentation":
					var segmentationResult = await InferSegmentation(imgStream, "segmentation");
					// The returned image stream is written to a temporary PNG and opened in the
					// default viewer.
					if (segmentationResult != null) { OpenPngDefaultViewer(segmentationResult, @"C:\temp\Segmentation.png"); }
					else { EMessageBox.ShowWarning("Error happened while trying to infer.", StdUiCaption); }
					break;
				case "sss_targets:json":
					// The full signature is passed on, so the request goes to
					// "<model>:sss_targets:json".
					var SSSTtargetsJson = await InferSSSTargetsJson(imgStream, signature);
					EMessageBox.Show("Results:\n" + SSSTtargetsJson, EModel.Name + ":" + signature);
					break;
				case "sss_targets:activationmap":
					var activationmap = await InferSSSTargetsActivationMap(imgStream, signature);
					if (activationmap != null)
					{ 
						OpenPngDefaultViewer(activationmap, @"C:\temp\Segmentation.png"); }
					else { EMessageBox.ShowWarning("Error happened while trying to infer.", StdUiCaption); }
					break;

				case "tracking":
					try
					{
						// Tracking has no wrapper in this dialog path; the raw response text is
						// shown.
						var trackingResult = await _connection.PostStreamAsync<string>(GetApiUrl(signature, ':'), imgStream, "image", "image.jpg");
						EMessageBox.Show("Results:\n" + trackingResult, EModel.Name+":"+ signature);
					}
					catch (HttpRequestException ex)
					{
						EMessageBox.ShowError($"{ex.Message}\n while requesting inference from {_connection} with signature {signature}", StdUiCaption);
					}
					break;
				default:
					break;
			}
		}

		#endregion

		#region Image inference wrappers

		/// <summary>
		/// Like the segmentation and side-scan wrappers, this checks the signature, posts the
		/// image, and turns an HttpRequestException into an error box and a null result; other
		/// exceptions propagate to the awaiting caller. This one and segmentation check the full
		/// signature string, not only the part before ':'.
		/// </summary>
		public async Task<string> InferClassification(Stream imageStream, string signature="classification")
		{
			if (!HasSignature(signature))
			{
                EMessageBox.ShowError("Signature '" + signature + "' is not supported by this DeepLearningModel", StdUiCaption);
				return null;
			}
			try{
				return await _connection.PostStreamAsync<string>(GetApiUrl(signature, ':'), imageStream, "image", "image.jpg");
			}
            catch (HttpRequestException ex)
            {
                EMessageBox.ShowError($"{ex.Message}\n while requesting inference from {_connection} with signature {signature}", StdUiCaption);
                return null;
            }
		}

        /// <summary>
        /// Synchronous and silent. It blocks on the post, and an unsupported signature, a null
        /// response, a missing "tracking" key or any exception all return null instead of showing a
        /// message.
        /// </summary>
        public TrackingPrediction InferTracking(Frame frame, string signature = "tracking")
        {
			if (!HasSignature(signature)) { return null; }
            try
            {
                // The response maps "tracking" to a dictionary from a name to lists of float
                // lists, which TrackingPrediction stores unchanged.
                var tracking = _connection.PostFileAsync<Dictionary<string, Dictionary<string, List<List<float>>>>>(GetApiUrl(signature, ':'), frame.EncodedFrame, "image", "image.jpg").Result;
                if (tracking == null) { return null; }
                return tracking.ContainsKey("tracking") ? new TrackingPrediction(frame.Timestamp,tracking["tracking"]) : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Blocks on the post and reads the entry keyed by the signature. A missing key or a failed
        /// request is caught and returns null; otherwise the result is label and probability arrays
        /// in dictionary order.
        /// </summary>
        public Tuple<string[], float[]> InferLabelsAndProbabilities(byte[] imageData, string signature="classification")
		{
			if (!HasSignature(signature)) { return null; }
            try
            {
                var predictions = _connection.PostFileAsync<Dictionary<string, Dictionary<string, float>>>(GetApiUrl(signature, ':'), imageData, "image", "image.jpg").Result;
                return Dict22Arrays(predictions[signature]);
            }
            catch (Exception) { return null; }
        }

        public async Task<Stream> InferSegmentation(Stream imageStream, string signature="segmentation")
		{
			if (!HasSignature(signature))
			{
                EMessageBox.ShowError("Signature '" + signature + "' is not supported by this DeepLearningModel", StdUiCaption);
				return null;
			}
            try
            {
                return await _connection.PostStreamAsync<Stream>(GetApiUrl(signature, ':'), imageStream, "image", "image.jpg");
            }
            catch (HttpRequestException ex)
            {
                EMessageBox.ShowError($"{ex.Message}\n while requesting inference from {_connection} with signature {signature}", StdUiCaption);
                return null;
            }
        }

        public async Task<string> InferSSSTargetsJson(Stream imageStream, string signature="sss_targets")
        {
            // Only the base name is checked, so suffixed forms such as "sss_targets:json" pass.
            if (!HasSignature(signature.Split(':')[0]))
            {
                EMessageBox.ShowError("Signature '" + signature + "' is not supported by this DeepLearningModel", StdUiCaption);
                return null;
            }
            try
            {
                return await _connection.PostStreamAsync<string>(GetApiUrl(signature, ':'), imageStream, "image", "image.jpg");
            }
            catch (HttpRequestException ex)
            {
                EMessageBox.ShowError($"{ex.Message}\n while requesting inference from {_connection} with signature {signature}", StdUiCaption);
                return null;
            }
        }

        public async Task<Stream> InferSSSTargetsActivationMap(Stream imageStream, string signature="sss_targets")
        {
            if (!HasSignature(signature.Split(':')[0]))
            {
                EMessageBox.ShowError("Signature '" + signature + "' is not supported by this DeepLearningModel", StdUiCaption);
                return null;
            }
            try
            {
                return await _connection.PostStreamAsync<Stream>(GetApiUrl(signature, ':'), imageStream, "image", "image.jpg");
            }
            catch (HttpRequestException ex)
            {
                EMessageBox.ShowError($"{ex.Message}\n while requesting inference from {_connection} with signature {signature}", StdUiCaption);
                return null;
            }
        }

        #endregion

        #region API POST commands

        /// <summary>
        /// Queues a command that asks for a ZIP, uploads it as a new version under
        /// "&lt;model&gt;/&lt;number&gt;", and then polls until the server lists that number.
        /// </summary>
        public void OnUploadModelVersionToServer()
        {
			string uiLabel = "Upload Model to Server";
            if (!Configurable) { EMessageBox.ShowError("This '"+Name+"' DeepLearning Model is not configurable, and thus will not accept uploads of other versions.", uiLabel); }
            CmdManager.Add(uiLabel, new simpleCommand(delegate (object tl, progressCallback cb) {
                // Prompt user to select ZIP folder which contains new SavedModel files.
                cb?.Invoke(-1, uiLabel + " | Requires Model files");
                int version = 1;
                var ofdModel = new OpenFileDialog { Filter = "ZIP Folders (.ZIP)|*.zip", Title = "Select ZIP file containing files for new SavedModel version" };
                Stream modelStream = null;
				// MF_Invoke waits for the dialog, so modelStream is set before it is checked
				// below.
				MF_Invoke(delegate () {
                    if (ofdModel.ShowDialog() == DialogResult.OK) { modelStream = ofdModel.OpenFile(); }
				});
				
				bool success = true;
				if (modelStream != null)
				{
					// Request v-number to appoint to uploaded SavedModel
					try { version = int.Parse(Path.GetFileName(ofdModel.FileName).ToLower().Replace(".zip", "").Trim()); }
					catch { }
					// The number comes from the file name ("7.zip" gives 7) and stays 1 if that
					// does not parse. When the server already lists versions, a number below 1 or
					// already taken becomes one past the larger of the listed maximum and Version:
					// with [1,2,3], Version 2 and "2.zip", it becomes 4.
					if (VersionsAvailable != null && VersionsAvailable.Count > 0) { if (version < 1 || VersionsAvailable.Contains(version)) { version = 1 + Math.Max(VersionsAvailable.Max(), Version); } }

                    // Relay ZIP folder to server together with given v-number
                    try
					{
						cb?.Invoke(-1, uiLabel + " | Uploading");
						var requestUrl = GetApiUrl($"{version}", '/');
						var res = _connection.PostStreamAsync<string>(requestUrl, modelStream, "model", ofdModel.FileName).Result;
					}
					catch (Exception)
					{
                        MF_BeginInvoke(delegate () {
                            EMessageBox.ShowError("Could not upload .zip-file for new Model version. Check your network connection, reconnect to the server, and validate your .zip-file contents.", uiLabel);
						});
					}

					// Poll for next [15] seconds waiting to retrieve the new uploaded version
					try
					{
						cb?.Invoke(-1, uiLabel + " | Configuring");
						// Checks once a second for up to 15 seconds, calling Update each time. The
						// loop stops as soon as VersionsAvailable contains the uploaded number,
						// which also flips the flag used in the report below.
						for (int i = 0; i < 15 & success; i++) { Thread.Sleep(1000); Update(); if (VersionsAvailable != null && VersionsAvailable.Contains(version)) { Refresh(); success = false; } }
					}
					catch (Exception)
					{
						MF_BeginInvoke(delegate (){ EMessageBox.ShowError("Could not configure the new Model version on Server. Validate your .zip-file contents.", uiLabel); });
					}
				}

				// Report result
				cb?.Invoke(success ? -1 : 1, success ? uiLabel + " | Error" : uiLabel + " | Complete");
                Thread.Sleep(2000);
            }));
        }

        /// <summary>
        /// Queues a command that posts versionSpecified, author, name and, when valid, the input
        /// resolution as JSON to ModelPath. Whether or not the post succeeds, it then re-reads the
        /// model, re-sorts the parent connection's children and refreshes on the main form.
        /// </summary>
        public void ConfigureServerWithModelParameters()
        {
			string uiLabel = "DeepLearning Model configuration";
			if (!Configurable) { EMessageBox.ShowError("This DeepLearning Model is locked and cannot be configured.", uiLabel); }
			CmdManager.Add(uiLabel, new simpleCommand(delegate (object tl, progressCallback cb) {
				cb?.Invoke(-1, uiLabel + " | Sending");
				var parameterObject = new Dictionary<string, object>();
                parameterObject["versionSpecified"] = VersionSpecified;
                parameterObject["author"] = Author;
                parameterObject["name"] = Name;
				// The resolution is sent only when it has exactly two entries.
				if (InputImageResolution != null && InputImageResolution.Count == 2) { parameterObject["inputImageResolution"] = InputImageResolution; }
				string sendString = JsonConvert.SerializeObject(parameterObject, Formatting.Indented);
                try
                {
                    _ = _connection.PostJSONAsync<string>(ModelPath, sendString).Result;
                    // Progress 1 marks completion and 0 marks an error.
                    cb?.Invoke(1, uiLabel + " | Complete");
                }
                catch (Exception)
                {
                    cb?.Invoke(0, uiLabel + " | Error");
                    MF_BeginInvoke(delegate () { EMessageBox.ShowError("Error while configuring model on server. Configuration changes might either not be stored or put to effect.", uiLabel); });
                }
                MF_BeginInvoke(delegate ()
				{
                    Update();
					getParent<DeepLearningConnection>()?.sortChildren();
                    Refresh(this);
                });
				Thread.Sleep(2000);
            }));
		}

		/// <summary>
		/// Every digit run in the label is collected: "480 x 640 (H x W)" gives 480 and 640. A
		/// third number, fewer than two, or a value below 1 throws, and the catch restores the old
		/// list and refreshes the grid label. A valid pair is pushed to the server.
		/// </summary>
		private void OnInputImageResolutionChanged()
		{
			var oldVal = InputImageResolution;
			try
			{
				InputImageResolution = new List<int>();
				foreach (Match capture in Regex.Matches(_InputImageResolutionLabel, @"\d+"))
				{
					if(InputImageResolution.Count >= 2) { throw new ArgumentException(); }
					InputImageResolution.Add(int.Parse(capture.Value));
				}
				if(InputImageResolution.Count != 2 || InputImageResolution[0] < 1 || InputImageResolution[1] < 1) { throw new ArgumentException(); }
				ConfigureServerWithModelParameters();
			}
			catch
			{
				InputImageResolution = oldVal;
				Refresh();
			}
		}

        /// <summary>
        /// Sends a DELETE to "&lt;model&gt;/&lt;version&gt;" and returns the connection's result;
        /// an exception shows the error and returns false.
        /// </summary>
        private bool RequestModelVersionDeletion(int versionToDelete)
        {
            var requestUrl = GetApiUrl($"{versionToDelete}", '/');
            try { return _connection.DeleteAsync(requestUrl).Result; }
            catch (Exception ex)
            {
                EMessageBox.ShowError($"Error while deleting model version on server. \n\nInfo on error: {ex}.", "DeepLearning Model deletion");
                return false;
            }
        }

		/// <summary>
		/// Sends a DELETE to the model path itself, removing all its versions.
		/// </summary>
		private bool RequestModelDeletion()
		{
            try { return _connection.DeleteAsync(GetApiUrl()).Result; }
            catch (Exception ex)
            {
                EMessageBox.ShowError($"Error while deleting model on server. \n\nInfo on error: {ex}.", "DeepLearning Model deletion");
				return false;
            }
        }

        #endregion

        #region ClassTree derivation

        /// <summary>
        /// Runs classification on a small embedded image only to learn the label set; the
        /// probabilities are ignored. Labels ["a","b"] give {"name": "Classification", "id":
        /// "classification", "children": [{"name": "a", "id": "a", "relation": "PARTOF"}, {"name":
        /// "b", ...}]}. If inference returns null, the NullReferenceException from .Item1 is caught
        /// in Update, which sets ClassTree to an empty string.
        /// </summary>
        private string GetFlatClassTreeFromInference()
		{
			try
			{
				byte[] overlap1 = Convert.FromBase64String(
					"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="
				);
				string tree = "";
				tree += "{\"name\": \"Classification\", \"id\": \"classification\", " + "\"children\": [";
				tree += string.Join(", ", InferLabelsAndProbabilities(overlap1, "classification").Item1.Select(l => "{" + "\"name\": \"" + $"{l}" + "\", \"id\": \"" + $"{l}" + "\", \"relation\": \"PARTOF\"}").ToArray());
				return tree + "]}";
			}
			catch (HttpRequestException)
			{
				return null;
			}
		}

		#endregion

		#region ENMSelectable method overrides/implementations

		public override string GetTypeName()
		{
			return "DeepLearningModel";
		}

		/// <summary>
		/// GetModelWithStrRep matches models by this string.
		/// </summary>
		public override string ToString()
		{
			return EModel.Name;
		}

		/// <summary>
		/// Only configurable models can be deleted, which also makes OnDelete a no-op otherwise.
		/// </summary>
		public override bool canBeDeleted()
		{
			return Configurable;
		}

		/// <summary>
		/// With several versions, the answers are 0 for all versions, 1 for the active Version and
		/// 2 for cancel. With one version, 0 deletes and 1 cancels, so answer 0 always means
		/// deleting the whole model. The request runs in a queued command, and the result is
		/// reported on the main form.
		/// </summary>
		public override void OnDelete(object sender, EventArgs e)
		{
            if (!canBeDeleted()) { return; }
            string uiLabel = "Delete Deep Learning Model";
			int answer;

			// if multiple versions are available, give user two options, else give them one
			if (VersionsAvailable != null && VersionsAvailable.Count > 1)
			{
                answer = EMessageBox.Show($"Delete one or all versions of Model '{GetLabel()}' from Server '{_connection.GetLabel()}' permanently?",
					uiLabel, $"Delete All Versions|Delete v{Version}|Cancel");

				if (answer == 2) { return; } // cancel
			}
			else
			{
                answer = EMessageBox.Show($"Delete Model '{GetLabel()}' from Server '{_connection.GetLabel()}' permanently?",
					uiLabel, "Delete|Cancel");

				if (answer == 1) { return; } // cancel
			}

			CmdManager.Add(uiLabel, new simpleCommand(delegate (object tl, progressCallback cb) {
				cb?.Invoke(-1, uiLabel + " | Requesting deletion");

				bool deleteAll = answer == 0;
				// we delete whole model or specific version depending on answer.
				bool success = deleteAll ? RequestModelDeletion() : RequestModelVersionDeletion(Version);

				// The conditional picks one of two delegates, and the trailing () calls it at once
				// on the main form thread.
				MF_BeginInvoke(delegate () {
                    (success ?
						new voidDel(delegate () {
							cb?.Invoke(1, uiLabel + " | Completed");
							if (deleteAll) { Delete(); }
						}) :
						new voidDel(delegate () 
						{ 
							cb?.Invoke(-1, uiLabel + " | Failed");
							EMessageBox.ShowError($"Could not confirm the deletion of Model '{GetLabel()}' from server '{_connection.GetLabel()}'.", "Delete Model");
						}))
						();
				});

				// wait 2 seconds before updating our model, since model may already have been deleted.
				Thread.Sleep(2000);
				// After a single-version deletion the model still exists, so it is re-read to
				// update its versions; after a full deletion there is nothing to fetch.
				if (!deleteAll) {Update();}
				MF_BeginInvoke(() => {
					Refresh();
				});
			}));

        }

		public override bool CanRemoveChild(ESelectable sel)
		{
			return false;
		}

		protected override void getPropertyFlags(PropertyFlags pf)
		{
			pf.hasVisible = false;
            pf.hasName = false;
			pf.saveChildren = false;
		}

		/// <summary>
		/// Grid rows are bound by member name strings. Editing Author or Name pushes the whole
		/// configuration to the server straight away.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Model Information");
			dgc.add("Author", "Author").setReadOnly(!Configurable).onChanged = delegate ()
			{
                ConfigureServerWithModelParameters();
				Refresh();
			};
			dgc.add("Name", "Name").setReadOnly(!Configurable).onChanged = delegate ()
			{
                ConfigureServerWithModelParameters();
                Refresh();
			};

            if (!string.IsNullOrEmpty(Description))
            {
                dgc.add("Description", "Description").setReadOnly(true);
            }

			// For example [480, 640] shows as "480 x 640 (H x W)", and a null list shows as
			// "Undefined".
			_InputImageResolutionLabel = InputImageResolution == null ? "Undefined" : string.Join(" x ", InputImageResolution) + " (H x W)";
			dgc.add("Input resolution", "_InputImageResolutionLabel").setReadOnly(!Configurable).onChanged = delegate ()
			{
				OnInputImageResolutionChanged();
			};
            dgc.add<string>("Signatures", Signatures == null || Signatures.Count == 0 ? "<undefined>" : string.Join(", ", Signatures)).setReadOnly(true);

            dgc.addCategory("Model Version");
			// The selectable version list appears only when the active Version is among the listed
			// ones; otherwise read-only fallbacks are shown.
			if (VersionsAvailable != null && VersionsAvailable.Count > 0 && VersionsAvailable.Contains(Version))
			{
				VersionsAvailable = VersionsAvailable.OrderBy(i => i).ToList();
                var versions_labels = VersionsAvailable.ToDictionary(v => v, v => $"v{v}");

                // Key -1 stands for the latest version, so available [1,3] gives the choices "v1",
                // "v3" and "latest available version (currently v3)".
                versions_labels[-1] = $"latest available version (currently v{VersionsAvailable.Max()})";
                _VersionSpecifiedLabel = versions_labels[VersionSpecified];
				
				// Choices are ordered as text, not by number.
				dgc.addList("Active version (select to change)", "_VersionSpecifiedLabel",
					from s in versions_labels.Values.OrderBy(s => s) select s,
					@"Available model versions on this DeepLearning Server. Only one model can be active at a time.").setReadOnly(!Configurable).onChanged = delegate ()
				{
                    // Maps the chosen label back to its version key, and pushes the configuration
                    // only when the choice differs.
                    int newValue = versions_labels.First(x => x.Value == _VersionSpecifiedLabel).Key;
                    if(newValue != VersionSpecified)
					{
                        VersionSpecified = newValue;
                        ConfigureServerWithModelParameters();
						Refresh();
					}
					
				};
                dgc.add("Active version is from", "VersionDate").setReadOnly(true);
                dgc.add<string>("Available versions", string.Join(", ", from s in VersionsAvailable select @"v" + s)).setReadOnly(true);
            }
			else {
				dgc.add<string>("Active version", Version == -1 ? "<no active model>" : $"v{Version}").setReadOnly(true);
                dgc.add("Active version is from", "LatestUpdate").setReadOnly(true);
                dgc.add<string>("Available versions", $"<unknown>").setReadOnly(true);
            }
            dgc.add("Latest available version is from", "LatestUpdate").setReadOnly(true);
        }

        #endregion

        #region Context menu methods

        public override bool HasContextMenu() { return true; }

		/// <summary>
		/// The order of items added here must match the order OnContextMenuCommand consumes them,
		/// including every signature condition.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			if (HasSignature("classification")) { items.Add("Infer classification on image file..."); }
			if (HasSignature("segmentation")) { items.Add("Infer segmentation on image file..."); }
			if (HasSignature("tracking")) { 
				items.Add("Track Pipeline in Imagery...");
				items.Add("Infer Tracking on image file..."); }
            if (HasSignature("sss_targets")) { 
				items.Add("Find targets on side scan image file..."); 
				items.Add("Get activationmap of targets on side scan image file..."); }
			if (Configurable) { items.Add("Upload new version of model (SavedModel) to server..."); }
        }

		/// <summary>
		/// Receives the index left after the base items and decrements it once per own item in the
		/// same order as GetContextMenuItems. With classification and tracking and 2 left,
		/// classification takes 2 to 1, pipeline tracking takes 1 to 0, and tracking inference
		/// matches at 0. After a match the index is -1, so no later item fires, and the remaining
		/// index is returned to the caller.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (HasSignature("classification")) { if (nIndex-- == 0) { TestInfer("classification"); } }
			if (HasSignature("segmentation")) { if (nIndex-- == 0) { TestInfer("segmentation"); } }
			if (HasSignature("tracking"))
			{
				if (nIndex-- == 0) { ImageObjectTracking.OnTrackObject(this, "pipeline"); }
				if (nIndex-- == 0) { TestInfer("tracking"); }
			}
            if (HasSignature("sss_targets")) 
			{
                if (nIndex-- == 0) { TestInfer("sss_targets:json"); }
                if (nIndex-- == 0) { TestInfer("sss_targets:activationmap"); }
            }
            if (Configurable) { if (nIndex-- == 0) { OnUploadModelVersionToServer(); } }
			return nIndex;
		}

		#endregion

		/// <summary>
		/// Rewinds the stream before copying, so it must be seekable. Each call overwrites the same
		/// file and then opens it with the system viewer; any failure shows a message.
		/// </summary>
		private static void OpenPngDefaultViewer(Stream fileStream, string tmpFileName = @"C:\temp\Segmentation.png")
		{
            // Write stream contents to temporary file, if possible.
            try
			{
				using (var fileOut = File.Create(tmpFileName))
				{
					fileStream.Seek(0, SeekOrigin.Begin);
					fileStream.CopyTo(fileOut);
				}
				// And start the resulting image with the system default viewer.
				EProcess.Start(tmpFileName);
			}
			catch (Exception)
			{
                EMessageBox.ShowError("Error while writing image. Could not save temporary image in " + tmpFileName + ".\n\n", StdUiCaption);
			}
		}

		/// <summary>
		/// Splits a dictionary into parallel key and value arrays in enumeration order: {"cat":
		/// 0.9, "dog": 0.1} gives ["cat","dog"] and [0.9, 0.1].
		/// </summary>
		private static Tuple<T1[], T2[]> Dict22Arrays<T1, T2>(Dictionary<T1, T2> dict)
		{
			var arr1 = new T1[dict.Count]; var arr2 = new T2[dict.Count];
			int iter = 0;
			foreach (var pair in dict) { arr1[iter] = pair.Key; arr2[iter] = pair.Value; iter += 1; }
			return new Tuple<T1[], T2[]>(arr1, arr2);
		}

		/// <summary>
		/// Returns a List of every DeepLearningModel over every DeepLearningConnection in the dataModel. Only DeepLearningModels with Ready-status from their respective connection is returned.
		/// </summary>
		/// <returns></returns>
		public static List<DeepLearningModel> GetAvailableModels()
		{
			List<DeepLearningModel> availableConnections = new List<DeepLearningModel>();
			var models = GlobalSingleton.DataModel.getSelectables<DeepLearningModel>();
			foreach (var model in models)
			{
				// Readiness is read from each model's parent connection.
				if (model.getParent<DeepLearningConnection>().Ready) { availableConnections.Add(model); }
			}
			return availableConnections;
		}

		/// <summary>
        /// Returns a List of every DeepLearningModel with a given signature over every DeepLearningConnection in the dataModel. Only DeepLearningModels with Ready-status from their respective connection is returned.
        /// </summary>
        /// <param name="signature"></param>
        /// <returns></returns>
        public static List<DeepLearningModel> GetModelsWithSignature(string signature)
        {
            List<DeepLearningModel> matches = new List<DeepLearningModel>();
            var availableConnections = GetAvailableModels();
            foreach (var dlm in availableConnections) { if (dlm.HasSignature(signature)) { matches.Add(dlm); } }
            return matches;
        }

		public static DeepLearningModel GetModelWithStrRep(string strRep)
		{
			List<DeepLearningModel> availablaeModels = GetAvailableModels();
			if (availablaeModels == null) { return null; }
			// The first model whose name matches wins when names repeat.
			return availablaeModels.FirstOrDefault(dlm => dlm.ToString() == strRep);
		}

		/// <summary>
		/// This should only be called when there is a need to open a MessageBox to the user before trying to infer an image on a DeepLearningModel.
		/// </summary>
		/// <param name="signature"></param>
		/// <returns></returns>
		public static DeepLearningModel UserChooseModel(string signature = null)
        {
			// Let the user choose the inferrence model to use
			List<DeepLearningModel> availableModels;
			// Without a signature, every model in the data model is offered regardless of its
			// connection's Ready state; with one, only ready models that have the signature are
			// offered.
			if (String.IsNullOrEmpty(signature))
			{
				availableModels = GlobalSingleton.DataModel.getSelectables<DeepLearningModel>();
				if (availableModels.Count == 0) { EMessageBox.ShowWarning("No DeepLearning Models via any available DeepLearning Connections to choose from", StdUiCaption); return null; }
			}
			else
			{
				availableModels = GetModelsWithSignature(signature);
				if (availableModels.Count == 0) { EMessageBox.ShowWarning("No DeepLearning Models supporting '" + signature + "' available from available DeepLearning Connections", StdUiCaption); return null; }
			}
			// A single match is returned without prompting; several open a picker.
			if (availableModels.Count != 1)
			{
				return GlobalSingleton.DataModel.getSelectableFromUser<DeepLearningModel>("Select DeepLearning Model", MF, availableModels);
			}
			else
			{
				return availableModels[0];
			}
        }

		/// <summary>
		/// The actual signatures might comprised of command signature (e.g. classification) and additional :parameters.
		/// </summary>
		private static readonly List<string> SupportedSignatureNames = new List<string> { "classification", "segmentation", "sss_targets", "tracking" };

        /// <summary>
        /// Caption for this class's message boxes; it hides a base member of the same name.
        /// </summary>
        new private const string StdUiCaption = "DeepLearning Model";
	}

	/// <summary>
	/// Pairs a frame's timestamp with the tracking dictionary taken from the server response.
	/// </summary>
	public class TrackingPrediction
    {
		public readonly DateTime Timestamp;
		public readonly Dictionary<string, List<List<float>>> Tracking;
        public TrackingPrediction(DateTime timestamp, Dictionary<string, List<List<float>>> tracking)
        {
			Timestamp = timestamp;
			Tracking = tracking; 
		}
    }
}
