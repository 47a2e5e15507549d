/*
 * Models a tree of coordinate frames in which each vector rotates its parent frame by anglex,
 * angley and anglez, then offsets it by dx, dy and dz. updatePosition walks the tree recursively
 * to compute each node's world position and can publish it to live data. DrawGL follows the same
 * rotate-then-translate order, so child nodes are drawn at this vector's tip. A 3D model from the
 * ExcavatorParts folder can be attached through the context menu or the property grid, and it is
 * saved as a path relative to that folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.Utils.LiveData;
using Alvetro.Utils;
using System.IO;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
	public class CoordinateSystemVector: ENMSelectable
	{
		/// <summary>
		/// Offset from the parent frame, applied after the rotations; DrawGL multiplies it by 100
		/// for drawing.
		/// </summary>
		public LinkedDouble dx=new LinkedDouble();
		public LinkedDouble dy=new LinkedDouble();
		public LinkedDouble dz=new LinkedDouble();

		public LinkedDouble anglex=new LinkedDouble();	// Grader
		public LinkedDouble angley=new LinkedDouble();
		public LinkedDouble anglez=new LinkedDouble();

		/// <summary>
		/// Scale factors for the attached model only, defaulting to 1; Attach3DObject links
		/// scale3Dy to dy when none of the three is linked.
		/// </summary>
		public LinkedDouble scale3Dx=new LinkedDouble(1);
		public LinkedDouble scale3Dy=new LinkedDouble(1);
		public LinkedDouble scale3Dz=new LinkedDouble(1);

		/// <summary>
		/// World position written by updatePosition; GetCenterPositionENZ_cm multiplies it by 100.
		/// </summary>
		public double	e_m,n_m,z_m;
		public bool publishToLiveData;

    private NM3DObject _3dModel;

		public static string s_GetTypeName() { return "Vector"; }
		public override string GetTypeName() { return s_GetTypeName(); }

		public override void OnRemoved(ESelectable.RemoveEvents mode)
		{
			base.OnRemoved(mode);
			_3dModel?.modelHandler?.DeleteGPUBuffers();
			_3dModel = null;
		}

    public override EVector3D GetCenterPositionENZ_cm()	{ return new EVector3D(e_m*100,n_m*100,z_m*100); }

		public override void onMoveTo()
		{
			GlobalSingleton.glp?.Camera?.SetTarget(GetCenterPositionENZ_cm());
		}

    public override void DrawGL(GLParameters Glp)
    {
      // With no VectorHierarchy parent, both the line and the 3D model are drawn.
      VectorHierarchy hierarchy = getParent<VectorHierarchy>();
      eGl.PushMatrix();
      double tx=dx.val*100;
      double ty=dy.val*100;
      double tz=dz.val*100;
      // Rotations go in X, Y, Z order, matching updatePosition, so the drawing agrees with the
      // computed e_m, n_m and z_m.
      eGl.Rotate(anglex.val,1,0,0);
      eGl.Rotate(angley.val,0,1,0);
      eGl.Rotate(anglez.val,0,0,1);

      if (hierarchy == null || hierarchy.DrawVectors)
      {
        bool selected = IsSelected(this);
        if (selected)
        {
          eGl.PushAttributes(eGl.AttributeMask.LineBit);
          eGl.LineWidth(eGl.getLineWidth() + (float)1);
        }
        eGl.BeginLines();
        eGl.glVertex(0f,0f,0f);
        eGl.glVertex(tx,ty,tz);
        eGl.End();
        if (selected)
          eGl.PopAttributes();
      }
      // Translating before base.DrawGL puts children at the end of this vector; PopMatrix below
      // undoes both rotation and translation.
      eGl.glTranslate(tx,ty,tz);
      if (IsSelected(this))
        Glp.DrawCoordinateSystem(true,100);

      base.DrawGL(Glp);
      eGl.PopMatrix();
      // The model is drawn after the pop, so it is rotated and scaled but not translated: it sits
      // at the vector's origin, not its tip.
      if (_3dModel != null)
      {
        if (hierarchy == null || hierarchy.Draw3D)
        {
          eGl.PushMatrix();
          eGl.Rotate(anglex.val, 1, 0, 0);
          eGl.Rotate(angley.val, 0, 1, 0);
          eGl.Rotate(anglez.val, 0, 0, 1);
          eGl.Scale(scale3Dx.val, scale3Dy.val, scale3Dz.val);
          _3dModel.DrawGL(Glp);
          eGl.PopMatrix();
        }
      }
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Add Vector");

			ToolStripMenuItem mnu = (ToolStripMenuItem)items.Add("Attach 3D Model");
			addAttachMenu(mnu.DropDownItems);
		}

		/// <summary>
		/// The base consumes its own items and returns the remaining index: 0 is "Add Vector", and
		/// the second decrement skips "Attach 3D Model", whose subitems use Click handlers instead.
		/// The leftover index goes to derived classes.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex=base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) onAddCS();

			nIndex--;
			return nIndex;
		}

		/// result added coordinate system
		public CoordinateSystemVector onAddCS()
		{
			CoordinateSystemVector cs=new CoordinateSystemVector();
			AddChild(cs,true);
			Select(cs);
			return cs;
		}

		private void addAttachMenu(ToolStripItemCollection items)
		{			
		string ExcavatorPartsFolder=Path.Combine(EUtil.GetProgramDataFolder(),"ExcavatorParts");

			List<string> models=new List<string>();
			collect3dFiles(ExcavatorPartsFolder,models);

			int thumbSize=calculateThumbSize(models);

			// This item has no Tag, so clicking it detaches the model through TryAttach3DObject.
			ToolStripMenuItem mnu = (ToolStripMenuItem)items.Add("<NONE>");
			mnu.Click+=item_Click;

			items.Add(new ToolStripSeparator());

			for (int	i = 0; i < models.Count; i++)
			{
				string fileEntry=models[i];
				// Entries starting with "----" become separators instead of model items.
				if (fileEntry.StartsWith("----")) {
					items.Add(new ToolStripSeparator());
					continue;
				}

				string fname=Path.GetFileName(fileEntry);

				mnu = (ToolStripMenuItem)items.Add(fname);
				try {
					// A PNG beside the model with the same base name becomes the thumbnail; any
					// load error is swallowed and the item simply has no image.
					string p=EUtil.removeExtension(fileEntry)+".png";
					if (File.Exists(p)) {
						mnu.ImageScaling=ToolStripItemImageScaling.None;
						Bitmap img=(Bitmap)Bitmap.FromFile(p);
						mnu.Image=EUtil.resizeImage(img,thumbSize,thumbSize);
            img.Dispose();
					}
				}
				catch (Exception)
				{
				}
				mnu.Tag=fileEntry;
				mnu.Click+=item_Click;
			}

		}

		protected virtual void item_Click(object sender, EventArgs e)
		{
			TryAttach3DObject(sender);
		}

		protected void TryAttach3DObject(object sender)
		{
			// A null Tag means the "<NONE>" item, which attaches null to clear the model.
			ToolStripDropDownItem mnu=(ToolStripDropDownItem)sender;
			if (mnu.Tag==null) {
				Attach3DObject(null);
				return;
			}
			string f3ds=(string)mnu.Tag;

			TryAttach3DObject(f3ds);
		}

		protected void TryAttach3DObject(string f3ds)
		{
			if (!NM3DObject.CanReadFile(f3ds))
			{
				EMessageBox.ShowError("Can't read file "+f3ds,"Can't Attach Object");
				return;
			}

			// IsValid decides whether the loaded model replaces the current one; if not, the
			// current model is kept and an error is shown.
			NM3DObject o=NM3DObject.Load3DModelInfo(f3ds,null,NM3DObject.ImportOptions.Target,false);
			if (o.IsValid())
			{
				Attach3DObject(o);
				return;
			}

			EMessageBox.ShowError("Failed to create object "+f3ds,"Can't Attach Object");
		}

		public void Attach3DObject(NM3DObject o)
		{
			_3dModel=o;

			// Also runs when o is null, so detaching can still link scale3Dy to dy.
			if (!scale3Dx.IsLinked && !scale3Dy.IsLinked && !scale3Dz.IsLinked) {
				scale3Dy.setLink(dy);
			}
		}

		private int calculateThumbSize(List<string> models)
		{
			try {
			Rectangle sb=Screen.FromPoint(Cursor.Position).WorkingArea;

			// The division is integer and done first: a 1040-pixel working height with 10 models
			// gives 104*70/100 = 72, limited to 64. With no models the division throws and 40 is
			// used.
			return Geometry.limit(sb.Height / models.Count*70/100, 16,64);
			} catch (Exception)
			{}
			return 40;
		}

		private void collect3dFiles(string path, List<string> v)
		{
			try {
				List<string> files=new List<string>();
				// Gathers files with five extensions from this directory only; subdirectories are
				// handled by the recursion below.
				string[] fileEntries=Directory.GetFiles(path,"*.3ds").Concat(Directory.GetFiles(path,"*.fbx")
					.Concat(Directory.GetFiles(path,"*.obj").Concat(Directory.GetFiles(path,"*.stp").Concat(Directory.GetFiles(path,"*.step"))))).ToArray();
				for (int	i = 0; i < fileEntries.Length; i++)
				{
					// Skips a path whose file name is already in this directory's list, so a file
					// matched by two patterns appears once.
					if (!fileExistsInList(fileEntries[i],files)) {
  					files.Add(fileEntries[i]);
					}
				}

				// Subfolder results go into the same local list before sorting, so the final order
				// is by full path across all folders.
				string[] subdirectoryEntries=Directory.GetDirectories(path);
				for (int	i = 0; i < subdirectoryEntries.Length; i++)
				{
					collect3dFiles(subdirectoryEntries[i],files);
				}

				files.Sort();
				v.AddRange(files);
			} catch (Exception)
			{
			}
		}

		private bool fileExistsInList(string fn, List<string> files)
		{
			// The leading backslash makes "a.obj" not match "ba.obj"; it assumes backslash
			// separators.
			string fn2="\\"+Path.GetFileName(fn);
			for (int i = 0; i < files.Count; i++)
			{
				if (files[i].EndsWith(fn2)) return true;
			}
			return false;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Rotation");
			dgc.addDoubleLiveDataLinked("Angle X",anglex,"deg","");
			dgc.addDoubleLiveDataLinked("Angle Y",angley,"deg","");
			dgc.addDoubleLiveDataLinked("Angle Z",anglez,"deg","");

			dgc.addCategory("Offset");
			dgc.addDoubleLiveDataLinkedWithXYUnit("X",dx,1,"");
			dgc.addDoubleLiveDataLinkedWithXYUnit("Y",dy,1,"");
			dgc.addDoubleLiveDataLinkedWithXYUnit("Z",dz,1,"");

			dgc.addCategory("Live Data");
			dgc.addBool("Publish position to Live Data","publishToLiveData","If publishing to Live data is enabled, the position of this cs is sent to live data, so that other objects can pick it up.");

			dgc.addCategory("3D Model");
			// The button text is the attached model's file path, or null when none is attached.
			dgc.addTextButton("Model",()=>_3dModel?.m_sFile,Show3DMenu,"Change the attached 3D model");
			dgc.addDoubleLiveDataLinkedWithXYUnit("Model width",scale3Dx,1,"Scale width");
			dgc.addDoubleLiveDataLinkedWithXYUnit("Model length",scale3Dy,1,"Scale Length");
			dgc.addDoubleLiveDataLinkedWithXYUnit("Model height",scale3Dz,1,"Scale height");
		}

		private void Show3DMenu()
		{
			ContextMenuStrip m=new ContextMenuStrip();
			addAttachMenu(m.Items);
			m.Show(Cursor.Position);
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.LinkedDouble(anglex,"anglex",0);
			ser.LinkedDouble(angley,"angley",0);
			ser.LinkedDouble(anglez,"anglez",0);

			ser.LinkedDouble(dx,"X",0);
			ser.LinkedDouble(dy,"Y",0);
			ser.LinkedDouble(dz,"Z",0);

			// The stored key is "PublishPositionToLiveData", while the grid edits the field
			// through the name "publishToLiveData".
			ser.SerializeBool(ref publishToLiveData,"PublishPositionToLiveData",false);

			// The path relative to the ExcavatorParts folder is saved (only the file name for a
			// model from elsewhere), and on load it is resolved under the ExcavatorParts
			// folder, so a model from elsewhere would not be found after reload.
			string name=_3dModel?.m_sFile;
			string partsFolder=Path.Combine(EUtil.GetProgramDataFolder(),"ExcavatorParts")+"\\";
			if (ser.IsSaving() && name!=null) name=name.StartsWith(partsFolder,StringComparison.OrdinalIgnoreCase)?name.Substring(partsFolder.Length):Path.GetFileName(name);
			ser.SerializeString(ref name,"Model3D",null);
			if (ser.IsLoading() && name!=null)
			{
				name=partsFolder+name;
				TryAttach3DObject(name);
			}
			ser.LinkedDouble(scale3Dx,"scaleX",1);
			ser.LinkedDouble(scale3Dy,"scaleY",1);
			ser.LinkedDouble(scale3Dz,"scaleZ",1);
		}

    public override bool OnTimer(int ticks)
		{
			bool bRebuild=base.OnTimer(ticks);

			// The six angle and offset values go to DirtyCheck; a dirty result requests a rebuild
			// even if the base did not.
			if (DirtyCheck.begin(this,"A").add(anglex.val).add(angley.val).add(anglez.val)
				.add(dx.val).add(dy.val).add(dz.val).isDirty())
			{
				bRebuild=true;
			}

			return bRebuild;
		}

		public void updatePosition(ECoordSystem3D parent_m)
		{
			bool changed=false;
			// Starts from a copy of the parent frame, so the rotations and the translation, which
			// is applied in the rotated axes, never change parent_m.
			ECoordSystem3D cs=new ECoordSystem3D(parent_m);
			cs.RotateX(anglex.val);
			cs.RotateY(angley.val);
			cs.RotateZ(anglez.val);
			cs.Translate(dx.val,dy.val,dz.val);

			// The single | evaluates all three calls, so all three coordinates are stored even
			// when the first one already changed; live data is sent only on a change.
			if (changed |= set(ref e_m,cs.P.x) | set(ref n_m,cs.P.y) | set(ref z_m,cs.P.z))
			{
				if (publishToLiveData)
				{
					GlobalSingleton.LiveDataHandler.AddPosition(this,new EVector3D(e_m,n_m,z_m),"Position","Position");
				}
			}
			
			// Only CoordinateSystemVector children are updated, each from this node's frame, and
			// this runs whether or not this node moved.
			foreach (CoordinateSystemVector child in m_Children.OfType<CoordinateSystemVector>())
			{
				child.updatePosition(cs);
			}
		}

		private bool set(ref double target, double val)
		{
			// Exact comparison, so any floating-point difference counts as a change.
			bool changed=target!=val;
			target=val;
			return changed;
		}
  }
}
