using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM.Maps;
using SelroNor;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// The "New Surface Name" dialog of onCreateSurfaceFromOtherSurfaces: the survey's surfaces as
        /// letters (A, B, ...), an equation over those letters, the new surface's name, and a choice
        /// of the stock equations saved before (stored with map file names, shown with letters).
        /// </summary>
        private class getEquation : AutoForm.Host
        {
            public readonly Dictionary<char, GeometryMapDisplayer> VarDictionary;
            public string Equation = "";
            public string surfaceName = "";

            private readonly string _options = "";
            private readonly Dictionary<string, string> _stockEquations;
            private readonly List<string> _stockNames;
            private int _stockIndex;

            public getEquation(List<GeometryMapDisplayer> displayers, Dictionary<string, string> stockEquations)
            {
                VarDictionary = CreateVariableSurfaceDictionary(displayers, ref _options);
                _stockEquations = stockEquations;
                _stockNames = new List<string> { "" };
                _stockNames.AddRange(stockEquations.Keys.OrderBy(k => k));
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Label("Surfaces", _options);
                if (_stockNames.Count > 1)
                {
                    int previous = _stockIndex;
                    v.Combo("Stock Equation", ref _stockIndex, _stockNames);
                    if (_stockIndex != previous && _stockIndex > 0)
                    {
                        surfaceName = _stockNames[_stockIndex];
                        Equation = ConvertTaggedEquation(_stockEquations[surfaceName], VarDictionary);
                    }
                }
                v.String("Equation", ref Equation, checkEquationandVariables(Equation, VarDictionary) ? null : "Use the surface letters above in a valid equation");
                v.String("Surface Name", ref surfaceName, string.IsNullOrWhiteSpace(surfaceName) ? "Give the new surface a name" : null);
            }
        }
    }
}
