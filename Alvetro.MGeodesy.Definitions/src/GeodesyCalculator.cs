/*
 * Wraps a CoordinateOperationChain so callers can convert 2D and 3D points forward and backward
 * between reference systems. The static create overloads build that chain from saved text, from
 * one reference system, from a source and destination pair, or from an existing chain, and they
 * return null when no chain results. Every instance member except ToString then passes its work to
 * the chain: conversion, scale and convergence, saving, and equality.
 */
using System;
using System.Collections.Generic;

using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions
{
    public class GeodesyCalculator
    {
        /// <summary>
        /// The create methods set this after construction, and every member except ToString reads
        /// it without a null check, so it must hold a chain before use.
        /// </summary>
        public CoordinateOperationChain chain;
        /// <summary>
        /// Being internal, code outside this assembly can get instances only through the create
        /// methods.
        /// </summary>
        internal GeodesyCalculator() { }
        public override string ToString()
        {
            if (chain == null)
                return string.Empty;
            return chain.HumanReadableInfo;
        }
        public string Save(Geodesy.saveAmount amount = Geodesy.saveAmount.Full)
        {
            return Geodesy.saveConversion(chain, amount);
        }
        public string SavePrj()
        {
            return Geodesy.saveAsPrj(chain);
        }
        public static GeodesyCalculator create(String data)
        {
            GeodesyCalculator gc = new GeodesyCalculator();
            gc.chain = Geodesy.loadConversion(data);
            // If loadConversion gives no chain, the caller gets null rather than a calculator with
            // an empty chain.
            if (gc.chain == null)
                return null;
            return gc;
        }
        public static GeodesyCalculator create(ReferenceSystem rs)
        {
            // With no base system there is nothing for the projection to start from, so no
            // calculator is built.
            if (rs.baseSystem == null)
                return null;
            GeodesyCalculator g = new GeodesyCalculator()
            {
                chain = new CoordinateOperationChain(rs.baseSystem, rs)
            };
            CoordinateOperation projection = rs.projection;
            // The single step goes from the base system to rs through rs's projection, so
            // converting turns base coordinates into projected ones.
            g.chain.Add(projection, rs.baseSystem, rs, false);
            return g;
        }
        public static GeodesyCalculator create(ReferenceSystem source, ReferenceSystem destination)
        {
            GeodesyCalculator gc = new GeodesyCalculator();
            
            // For the WGS84 source the route is built by hand: a dummy Helmert step to the
            // destination's base system, then the destination's projection.
            if(source == ReferenceSystem.WGS84)
            {
                CoordinateOperationChain cc = new CoordinateOperationChain(source, destination);
                cc.Add(CoordinateOperation.createDummyHelmert(source,destination.baseSystem), source, destination.baseSystem, false);
                cc.Add(destination.projection, destination.baseSystem, destination, false);
                gc.chain = cc;
                return gc;
            }
            // Any other source asks convertTo for candidate chains. Only the first one is kept,
            // and an empty list gives null.
            List<CoordinateOperationChain> chains = source.convertTo(destination, false);

            if (chains.Count == 0)
                return null;

            gc.chain = chains[0];

            return gc;

        }
        public static GeodesyCalculator create(CoordinateOperationChain chain)
        {
            if (chain == null)
                return null;
            return new GeodesyCalculator() { chain = chain };
        }
        public GeodesyCalculator withoutTransformation()
        {
            GeodesyCalculator chain = new GeodesyCalculator();
            // The result is a new calculator around the reduced chain, and this instance keeps its
            // own chain.
            CoordinateOperationChain cc = this.chain.withoutTransformation();
            chain.chain = cc;            
            return chain;

        }
        public EVector2D Convert(EVector2D vec)
        {
            // The 2D point is wrapped as an EVector3D so the chain can take it, and the result is
            // cut back to EVector2D.
            return new EVector2D(chain.convert(new EVector3D(vec)));
        }
        public EVector3D Convert(EVector3D vec)
        {
            return chain.convert(vec);
        }
        public EVector2D ConvertBackward(EVector2D vec)
        {
            return new EVector2D(chain.convertBackwards(new EVector3D(vec)));
        }
        public EVector3D ConvertBackward(EVector3D vec)
        {
            return chain.convertBackwards(vec);
        }
        
        public Datum GetDatum()
        {
            return chain.getTargetSystem().datum;            
        }

        public List<GeodesyCalculator> ConvertFrom(ReferenceSystem sourceSystem, EVector2D llHint_deg = null)
        {
            List<GeodesyCalculator> ccs = new List<GeodesyCalculator>();
            // When sourceSystem is already this chain's source, the list holds a single calculator
            // built on a copy of the chain from the CoordinateOperationChain copy constructor.
            if( sourceSystem == getSourceReferenceSystem())
            {
                GeodesyCalculator gc = new GeodesyCalculator();
                gc.chain = new CoordinateOperationChain(this.chain);
                ccs.Add(gc);
                return ccs;
            }
            // Otherwise there is one calculator for each chain that convertTo finds from
            // sourceSystem to this chain's target, and the list is empty when none exist.
            foreach(CoordinateOperationChain chain in sourceSystem.convertTo(this.chain.getTargetSystem(), false))
            {
                GeodesyCalculator gc = new GeodesyCalculator();
                gc.chain = chain;
                ccs.Add(gc);
            }
            return ccs;
        }
        public ReferenceSystem getReferenceSystem()
        {
            return chain.getTargetSystem();
        }
        public ReferenceSystem getSourceReferenceSystem()
        {
            return chain.getSourceSystem();
        }
        public double MeridianConvergenceEN(EVector3D ENz)
        {
            return chain.MeridianConvergence(ENz);
        }
        public double PointScaleFactorEN(EVector3D ENz)
        {
            return chain.pointScale(ENz);
        }
        public double PointScaleFactorLL(EVector3D LonLat_deg)
        {
            return chain.pointScaleLL(LonLat_deg);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            GeodesyCalculator gc = obj as GeodesyCalculator;
            if (gc == null)
                return false;
            return chain.Equals(gc.chain);
        }
        public bool isSupported()
        {
            return chain.isSupported();
        }
    }
}
