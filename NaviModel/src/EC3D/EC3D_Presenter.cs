/*
 * Drives EC-3D cleaning. The presenter keeps two ordered grids of cleaning methods, absolute and
 * relative, and hands them to an EC3DSource for preview and commit, absolute methods first.
 * Absolute methods form a chain through IsFilteredPrevMethod, in which each method's
 * ComputeFiltered result becomes the next method's input mask. Deleting, swapping and the
 * SetIsFiltered helpers keep that chain consistent. CleaningMethodViewModel shows each method's
 * fields as text for grid editing and parses edits back from a leading run of digits and
 * punctuation. The repository supplies the method choices, and Settings exposes the votes control.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.EC3D
{
    public class Settings : Host
    {
        public int Votes;

        /// <summary>
        /// The max content for the votes selector
        /// </summary>
        private int _maxVotes;

        private bool _isMinMaxSet;

        public Settings(int initVotes, int maxVotes)
        {
            Votes = initVotes;
            _maxVotes = maxVotes;
        }

        public void ExposeGui(Handler v)
        {
            v.IntNumericUpDown("Votes", ref Votes, "", 1, null, true, false, null);

            //The control might not exist
            if (!_isMinMaxSet)
            {
                // The numeric control is looked up by the name "Votesnud"; if it is not found, the
                // range is left as it was and the method returns.
                var nudVotes = (v.getControl("Votesnud") as NumericUpDown);
                if (nudVotes == null)
                    return;
                nudVotes.Minimum = 0;
                nudVotes.Maximum = _maxVotes;
            }
        }
    }



    public class EC3DPresenter
    {
        /// <summary>
        /// Selects which grid an operation targets; All means both lists, with absolute methods
        /// before relative ones in GetCleaningMethods. Methods that test only for Rel treat All
        /// like Abs.
        /// </summary>
        public enum Type
        {
            Abs,
            Rel,
            All
        }

        public readonly IEC3DView _view;
        public readonly IEC3DRepository _repository;
        private EC3DSource _source;

        //Methods for current grid
        private BindingList<CleaningMethodViewModel> _cleaningMethodsRelative = new BindingList<CleaningMethodViewModel>();
        private BindingList<CleaningMethodViewModel> _cleaningMethodsAbsolute = new BindingList<CleaningMethodViewModel>();

        public EC3DPresenter(IEC3DView view, IEC3DRepository repository, EC3DSource source)
        {
            _cleaningMethodsRelative.AllowRemove = true;
            _cleaningMethodsAbsolute.AllowRemove = true;
            _view = view;
            view.Presenter = this;
            _repository = repository;
            _source = source;
        }

        public List<CleaningMethod> MethodChoices
        {
            get { return _repository.CleaningMethodChoices(); }
        }

        public List<string> ColumnNames
        {
            get { return new List<string>() { "Method", "Value", "LeftPercent", "LeftIntersection", "RightIntersection", "RightPercent" }; }
        }

        public CleaningMethodViewModel AddNewCleaningMethod(CleaningMethod m, EC3DPresenter.Type t)
        {
            CleaningMethodViewModel nV = new CleaningMethodViewModel(m);
            // Any type other than Rel, including All, adds to the absolute list and marks the
            // method as absolute.
            if (t == EC3DPresenter.Type.Rel)
                _cleaningMethodsRelative.Add(nV);
            else
            {
                _cleaningMethodsAbsolute.Add(nV);
                m.IsAbsoluteMethod = true;
            }

            return nV;
        }

        public void DeleteCleaningMethod(int row, EC3DPresenter.Type t)
        {
            if (t == EC3DPresenter.Type.Rel)
            {
                _cleaningMethodsRelative.RemoveAt(row);
            }
            else
            {
                // Removing an absolute method splices the chain: the next method takes over the
                // deleted method's input mask. Example: with A, B, C, deleting B gives C the mask
                // B had, which came from A. When the deleted row is the last one,
                // GetCleaningMethod returns null for row + 1 and nothing is passed on.
                CleaningMethod m = GetCleaningMethod(row, t);
                CleaningMethod mNext = GetCleaningMethod(row + 1, t);
                if (m != null && mNext != null)
                    mNext.IsFilteredPrevMethod = m.IsFilteredPrevMethod;
                _cleaningMethodsAbsolute.RemoveAt(row);
            }
        }

        public void SwapCleaningMethod(int first, int second, EC3DPresenter.Type t)
        {
            //Swap methods
            BindingList<CleaningMethodViewModel> cleaningMethodsForGrid;
            if (t == EC3DPresenter.Type.Rel)
                cleaningMethodsForGrid = _cleaningMethodsRelative;
            else
                cleaningMethodsForGrid = _cleaningMethodsAbsolute;

            // Both indices must be valid rows, because the BindingList indexer throws otherwise;
            // assigning items raises its ListChanged events for the bound grid.
            CleaningMethodViewModel tmp = cleaningMethodsForGrid[first];
            cleaningMethodsForGrid[first] = cleaningMethodsForGrid[second];
            cleaningMethodsForGrid[second] = tmp;

            // These are read after the swap, so methodFirst is the method now at the lower index. The
            // earlier method takes over the original input mask, and the later one is fed from its
            // result. The code does this only when both indices are in range.
            CleaningMethod methodFirst = GetCleaningMethod(Math.Min(first, second), t);
            CleaningMethod methodSecond = GetCleaningMethod(Math.Max(first, second), t);
            if (methodSecond == null || methodFirst == null)
                return;

            //If the methods are not absolute (have filtered points) we have to recalculate
            methodFirst.IsFilteredPrevMethod = methodSecond.IsFilteredPrevMethod;
            // This must run after the line above has updated methodFirst's mask, or the later
            // method would be fed from stale input.
            methodSecond.IsFilteredPrevMethod = methodFirst.ComputeFiltered();
        }

        public void ClearMethods(EC3DPresenter.Type t)
        {
            // Any value other than Abs or Rel clears both lists.
            if (t == Type.Abs)
            {
                _cleaningMethodsAbsolute.Clear();
            }
            else if ( t == Type.Rel)
            {
                _cleaningMethodsRelative.Clear();
            }
            else
            {
                _cleaningMethodsAbsolute.Clear();
                _cleaningMethodsRelative.Clear();
            }
        }

        public BindingList<CleaningMethodViewModel> GetCleaningMethodsForGrid(EC3DPresenter.Type t)
        {
            if (t == EC3DPresenter.Type.Rel)
                return _cleaningMethodsRelative;

            return _cleaningMethodsAbsolute;
        }

        /// <summary>
        /// Returns null for an index at or past the end of the chosen list, which
        /// DeleteCleaningMethod and SwapCleaningMethod rely on at the last row.
        /// </summary>
        public CleaningMethod GetCleaningMethod(int rowIdx, EC3DPresenter.Type t)
        {
            if (t == EC3DPresenter.Type.Rel)
            {
                if (rowIdx < _cleaningMethodsRelative.Count)
                    return _cleaningMethodsRelative[rowIdx].GetCleaningMethod();
            }
            else
            {
                if (rowIdx < _cleaningMethodsAbsolute.Count)
                    return _cleaningMethodsAbsolute[rowIdx].GetCleaningMethod();
            }
            return null;
        }

        public CleaningMethodViewModel GetViewModelCleaningMethod(int rowIdx, EC3DPresenter.Type t)
        {
            if (t == EC3DPresenter.Type.Rel)
            {
                if (rowIdx < _cleaningMethodsRelative.Count)
                    return _cleaningMethodsRelative[rowIdx];
            }
            else
            {
                if (rowIdx < _cleaningMethodsAbsolute.Count)
                    return _cleaningMethodsAbsolute[rowIdx];
            }
            return null;
        }

        public void PreviewClick(int votes, System.Action onFinished, int absIdx = -1, bool single = false)
        {
            List<CleaningMethod> methods;
            // A negative absIdx means a full preview: every method runs and the source is told to
            // reset filtered state. Otherwise the combined list, absolute first, is skipped up to
            // absIdx. Example: absolute [A, B, C] and relative [R] with absIdx 2 runs [C, R] and
            // keeps the existing masks.
            var resetFiltered = absIdx < 0;

            if (resetFiltered)
            {
                methods = GetCleaningMethods(Type.All).ToList();
            }
            else
            {
                methods = GetCleaningMethods(Type.All).Skip(absIdx).ToList();
            }

            // The source's preview runs inside a blocking progress dialog, whose thread info is
            // passed to Preview as ti.
            ProgressForm.StartBlocking("EC-3D", "Calculating preview", (x) =>
            {
                _source.Preview(methods, votes, onFinished, x, resetFiltered);
            }, true, null, GlobalSingleton.MF);
        }

        public void CommitClick(int votes, bool cutout = false)
        {
            ECrashLog.sLogMessage("EC3D-CommitClick");

            // Votes below 1, including the 0 the settings control permits, are raised to 1.
            if (votes < 1)
                votes = 1;

            _source.Commit("Apply EC-3D Cleaning", GetCleaningMethods(Type.All), votes, cutout);
        }

        public double[] GetGlPts()
        {
            return _source.GetGlPts();
        }

        public EVector3D GetGlPtsCenter()
        {
            return _source.GetGlPtsCenter();
        }

        public List<CleaningMethod> GetCleaningMethods(Type t)
        {
            switch (t)
            {
                case EC3DPresenter.Type.Rel:
                    return _cleaningMethodsRelative.Select(x => x.GetCleaningMethod()).ToList();
                case EC3DPresenter.Type.Abs:
                    return _cleaningMethodsAbsolute.Select(x => x.GetCleaningMethod()).ToList();
                case EC3DPresenter.Type.All:
                default:
                    // All and any unlisted value give absolute methods followed by relative ones.
                    // Each call builds a new list, but it holds the same CleaningMethod objects
                    // the view models hold.
                    return _cleaningMethodsAbsolute.Concat(_cleaningMethodsRelative).Select(x => x.GetCleaningMethod()).ToList();
            }
        }

        public void CleanUp()
        {
            _source.CleanUp();
        }

        public bool CutOutPossible()
        {
            return _source.CutOutImplemented();
        }

        public string GetEmptyCellValue()
        {
            return "-";
        }

        public void DeleteUnused()
        {
            // The loops run over ToList copies, so removals do not alter the collection being
            // enumerated; each removal is handed to GlobalSingleton.MF_Invoke.
            foreach (var c in _cleaningMethodsRelative.ToList())
                if (c.GetCleaningMethod().DoDelete)
                    GlobalSingleton.MF_Invoke(() => _cleaningMethodsRelative.Remove(c));

            foreach (var c in _cleaningMethodsAbsolute.ToList())
                if (c.GetCleaningMethod().DoDelete)
                    GlobalSingleton.MF_Invoke(() => _cleaningMethodsAbsolute.Remove(c));
        }

        public DBSurvey GetDbSurvey()
        {
            return _source.GetDbSurvey();
        }

        public void SetIsFilteredPrevOnRel()
        {
            // Gives every relative method the last absolute method's output as its input mask,
            // calling ComputeFiltered once per relative method. Nothing changes when there is no
            // absolute method or the last one's input mask is null or empty.
            if (_cleaningMethodsAbsolute.Count < 1) return;

            // If there is an absolute method, we have to OR the IsFiltered arrays
            var absoluteMethods = _cleaningMethodsAbsolute.Select(x => x.GetCleaningMethod());
            var metLastAbs = absoluteMethods.LastOrDefault();
            if (metLastAbs?.IsFilteredPrevMethod == null || metLastAbs.IsFilteredPrevMethod.Length < 1) return;

            foreach (var absMet in _cleaningMethodsRelative)
                absMet.GetCleaningMethod().IsFilteredPrevMethod = metLastAbs.ComputeFiltered();
        }

        public void ResetIsFilteredAbs()
        {
            // Replaces each relative method's input mask with an all-false array of the same
            // length; every mask must already be non-null.
            foreach (var absMet in _cleaningMethodsRelative)
            {
                var met = absMet.GetCleaningMethod();
                met.IsFilteredPrevMethod = new bool[met.IsFilteredPrevMethod.Length];
            }
        }

        public void SetIsFilteredPrevOnAbs(int latestAdded)
        {
            if (_cleaningMethodsAbsolute.Count < 1) return;

            // If there is an absolute method, we have to OR the IsFiltered arrays
            var absoluteMethods = _cleaningMethodsAbsolute.Select(x => x.GetCleaningMethod()).ToList();
            // Passes the output of the absolute method at latestAdded to the method after it;
            // latestAdded + 1 must be a valid index, or the List indexer throws. Example: with
            // four absolute methods, latestAdded 1 sets method 2's input from method 1.
            var metLastAbs = absoluteMethods[latestAdded];
            absoluteMethods[latestAdded + 1].IsFilteredPrevMethod = metLastAbs.ComputeFiltered();
        }
    }

    /// <summary>
    /// Adapts one CleaningMethod for a grid row: each property turns a field into display text or
    /// parses edited text back, and unset nullable fields show EmptyCell.
    /// </summary>
    public class CleaningMethodViewModel
    {
        [System.ComponentModel.DisplayName("Value")]
        public string Value
        {
            get {
                // DBSCAN is checked first because its value is two numbers. Example: Eps 0.25 and
                // MinPts 5 display as "0.25 eps, 5 pts".
                DBSCAN dbScanMethod = _cleaningMethod as DBSCAN;
                if (dbScanMethod != null)
                {
                    var eps = dbScanMethod.Eps.ToString(CultureInfo.InvariantCulture).Replace(',', '.');
                    return string.Format("{0} eps, {1} pts", eps, dbScanMethod.MinPts);
                }

                // The runtime type of Value decides the format. An int 12 shows as "12pts". A
                // float is scaled by 0.01, so a stored 50 goes to GetXYValue as 0.5 and is shown
                // with two decimals and the unit short name.
                if (_cleaningMethod.Value is int)
                {
                    var pts = (int)_cleaningMethod.Value;
                    return string.Format("{0}pts", pts);
                }
                else if (_cleaningMethod.Value is float)
                {
                    var precentage = (float)_cleaningMethod.Value;
                    return GlobalUnitScheme.GetXYValue(precentage * 0.01).ToString("F", CultureInfo.InvariantCulture) + GlobalUnitScheme.GetXYUnitShortName();
                }
                else if (_cleaningMethod.Value is string)
                {
                    return _cleaningMethod.Value as string;
                }
                else
                {
                    return EmptyCell;
                }
            }
            set
            {
                DBSCAN dbScanMethod = _cleaningMethod as DBSCAN;
                if (dbScanMethod != null)
                {
                    // Expects text shaped like the getter's output: spaces are removed and the
                    // text is split at the comma. Example: "0.25 eps, 5 pts" becomes "0.25eps" and
                    // "5pts", giving Eps 0.25 (rounded to two decimals) and MinPts 5 from the
                    // leading digits.
                    var valueArray = value.Replace(" ", string.Empty).Split(',');
                    dbScanMethod.Eps = Math.Round(StripCharsDouble(valueArray[0]), 2);
                    var epsCount = valueArray[1].TakeWhile(char.IsNumber).Count();
                    dbScanMethod.MinPts = Convert.ToInt32(((string)valueArray[1]).Substring(0, epsCount));
                }
                else
                {
                    // The current type of Value picks the parser, so an edit keeps that type. For
                    // an int, "12.7pts" strips to 12.7 and is truncated to 12.
                    if (_cleaningMethod.Value is int)
                    {
                        _cleaningMethod.Value = (int)StripChars(value);
                    }
                    else if (_cleaningMethod.Value is float)
                    {
                        // The displayed value is converted back to metres and the stored scale.
                        // For example, an edit of "0.5" in metres is stored as 50.
                        _cleaningMethod.Value = (float)GlobalUnitScheme.GetXYValueInMeter(StripChars(value)) * 100.0f;
                    }
                    else if (_cleaningMethod.Value is string)
                    {
                        _cleaningMethod.Value = value;
                    }
                }
            }
        }

        [System.ComponentModel.DisplayName("Method")]
        public string Method
        {
            get { return _cleaningMethod.ToString(); }
        }

        [System.ComponentModel.DisplayName("Left (%)")]
        public string LeftPercent
        {
            get
            {
                if (_cleaningMethod.LeftPercent.HasValue)
                    return String.Format("{0}%", _cleaningMethod.LeftPercent);
                else return EmptyCell;
            }
            // Text such as "15%" parses to 15, because the prefix stops at the percent sign.
            set { _cleaningMethod.LeftPercent = StripChars(value); }
        }

        [System.ComponentModel.DisplayName("Right (%)")]
        public string RightPercent
        {
            get
            {
                if (_cleaningMethod.RightPercent.HasValue)
                    return String.Format("{0}%", _cleaningMethod.RightPercent);
                else return EmptyCell;
            }
            set { _cleaningMethod.RightPercent = StripChars(value); }
        }

        [System.ComponentModel.DisplayName("Left (Inter)")]
        public string LeftInterSection
        {
            get
            {
                if (_cleaningMethod.LeftInterSection.HasValue)
                    return String.Format(_cleaningMethod.LeftInterSection.ToString());
                else return EmptyCell;
            }
            // The parsed value is truncated to int, so "3.9" stores 3.
            set { _cleaningMethod.LeftInterSection = (int)StripChars(value); }
        }

        [System.ComponentModel.DisplayName("Right (Inter)")]
        public string RightInterSection
        {
            get
            {
                if (_cleaningMethod.RightInterSection.HasValue)
                    return String.Format(_cleaningMethod.RightInterSection.ToString());
                else return EmptyCell;
            }
            set { _cleaningMethod.RightInterSection = (int)StripChars(value); }
        }

        /// <summary>
        /// The same text EC3DPresenter.GetEmptyCellValue returns.
        /// </summary>
        public readonly string EmptyCell = "-";
        private CleaningMethod _cleaningMethod;

        public CleaningMethodViewModel(CleaningMethod m)
        {
            _cleaningMethod = m;
        }

        public CleaningMethod GetCleaningMethod()
        {
            return _cleaningMethod;
        }

        /// <summary>
        /// Reads the longest leading run of digits and punctuation other than '%', turns commas
        /// into dots and parses the result with the invariant culture. Example: "3,5 m" reads
        /// "3,5", becomes "3.5" and returns 3.5. A prefix that fails to parse gives 0 instead of an
        /// error.
        /// </summary>
        private float StripChars(string s)
        {
            int countNumberOrPunctuation = s.TakeWhile(c => (Char.IsNumber(c) || Char.IsDigit(c) || (Char.IsPunctuation(c) && c != '%'))).Count();
            string subString = s.Substring(0, countNumberOrPunctuation);
            subString = subString.Replace(',', '.');

            float res = 0.0f;
            try
            {
                res = Convert.ToSingle(subString, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            
            return res;
        }

        /// <summary>
        /// Uses the same prefix rule as StripChars and returns the value as a double.
        /// </summary>
        private double StripCharsDouble(string s)
        {
            int countNumberOrPunctuation = s.TakeWhile(c => (Char.IsNumber(c) || Char.IsDigit(c) || (Char.IsPunctuation(c) && c != '%'))).Count();
            string subString = s.Substring(0, countNumberOrPunctuation);
            subString = subString.Replace(',', '.');

            double res = 0.0f;
            try
            {
                res = Convert.ToSingle(subString, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            return res;
        }
    }

    public class EC3DRepository : IEC3DRepository
    {
        private List<CleaningMethod> _methodsChoices = new List<CleaningMethod>();

        public EC3DRepository(bool isPointCloud)
        {
            // The choice list is built once: these eight methods always, plus DistanceToSurface
            // only when isPointCloud is false.
            _methodsChoices.Add(new NeighboursInSphere());
            _methodsChoices.Add(new PointsInCylinder());
            _methodsChoices.Add(new DistanceToMedian());
            _methodsChoices.Add(new DistanceToAverageSurface());
            _methodsChoices.Add(new DistanceToNeighbour());
            _methodsChoices.Add(new MeanDistanceKNeighbours());
            _methodsChoices.Add(new MeanDistanceKNeighboursZ());
            _methodsChoices.Add(new SpikeCleaning());

            if (isPointCloud) return;
            _methodsChoices.Add(new DistanceToSurface());
        }

        public List<CleaningMethod> CleaningMethodChoices()
        {
            // Returns the repository's own list, not a copy, so a change made by one caller is
            // seen by later callers.
            return _methodsChoices;
        }
    }
}
