using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Globalization;

namespace Alvetro.Common.MGeometry
{
   /// <summary>
   /// This class represents a general matrix, it overloads a lot of the operators for easy usage.
   /// </summary>
   [DebuggerTypeProxy(typeof(EMatrixDebugView))]
   public class EMatrix : IEnumerable<double>
   {
       /// <summary>
       /// debugger view to replace the standard normal view with a more intelligent one
       /// </summary>
       public class EMatrixDebugView
       {
           private EMatrix source;

           internal EMatrixDebugView(EMatrix source)
           {
               this.source = source;
           }

           public string Dim
           {
               get
               {
                   return string.Format("X = {0} Y = {1}", this.source.X, this.source.Y);
               }
           }

           [DebuggerTypeProxy(typeof(ERowD))]
           public class ERowD : EMatrix
           {
               public ERowD(EMatrix t)
               {
                   x = t.x;
                   y = t.y;
                   data = (double[])t.data.Clone();
               }

               [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
               public double[] Value1
               {
                   get { return this.data; }
                   set { this.data = value; }
               }
           }

           [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
           public ERowD[] Value
           {
               get
               {
                   // The debugger view shows one 1xX row object per matrix row, so that rows can
                   // be expanded separately.
                   ERowD[] rows = new ERowD[this.source.Y];
                   for (int i = 0; i < this.source.Y; i++)
                   {
                       rows[i] = new ERowD(this.source.block(1, this.source.X)[i, 0]);
                   }

                   return rows;
               }
           }

       }

       /// <summary>
       /// This class provides nice initialization of diagonal matrices
       /// </summary>
       public class InitDiag : IEnumerable
       {
           readonly EMatrix data;

           /// <summary>
           /// initialize a diagonal matrix with dimensionality ixi
           /// </summary>
           /// <param name="i"></param>
           public InitDiag(int i)
           {
               // Values added through the initialiser are collected as a column. The implicit
               // conversion then places them on the diagonal of an identity matrix of the same
               // size.
               data = new EMatrix(i, 1);
           }

           public IEnumerator GetEnumerator()
           {
               return data.GetEnumerator();
           }

           public void Add(double x)
           {
               data.Add(x);
           }

           public static implicit operator EMatrix(InitDiag input)
           {
               EMatrix result = EMatrix.Eye(input.data.Y);
               for (int i = 0; i < input.data.Y; i++)
                   result[i, i] = input.data[i, 0];

               return result;
           }
       }

       int x;
       int y;
       double[] data;
       int initIndex;

        public int Y
       {
           get
           {
               return y;
           }
       }

       public int X
       {
           get
           {
               return x;
           }
       }

       public int Length
       {
           get
           {
               return x * y;
           }
       }

       /// <summary>
       /// subclass for providing block matrices
       /// </summary>
       public class EMatrixBlock
       {
           readonly EMatrix source;
           readonly int numRows;
           readonly int numCols;

           public EMatrixBlock(EMatrix _source, int _numRows, int _numCols)
           {
               source = _source;
               numRows = _numRows;
               numCols = _numCols;
           }

           /// <summary>
           /// The indexer takes block coordinates in element units: [r, c] is the top-left element
           /// of a block of numRows by numCols. Getting returns a copy. Setting writes straight
           /// into the source matrix.
           /// </summary>
           public EMatrix this[int y, int x]
           {
               get
               {
                   return source.retrieveBlock(numRows, numCols, y, x);
               }
               set
               {
                   source.assignBlock(value, numRows, numCols, y, x);
               }
           }
       }

       /// <summary>
       ///  Empty constructor
       /// </summary>
       public EMatrix()
       {
       }

       /// <summary>
       /// Ordinary matrix constructor taking in Y and X dimensions of the matrix
       /// </summary>
       /// <param name="y">The number of rows/height of the matrix</param>
       /// <param name="x">The number of columns/width of the matrix</param>
       public EMatrix(int y, int x)
       {
           data = new double[y * x];
           this.x = x;
           this.y = y;
       }

       /// <summary>
       /// Constructor initializing the matrix with the provided double[] array
       /// </summary>
       /// <param name="y">the height</param>
       /// <param name="x">the width</param>
       /// <param name="data">the raw column-major data to be given to the EMatrix</param>
       public EMatrix(int y, int x, double[] data)
       {
           this.data = data;
           this.x = x;
           this.y = y;
       }

       /// <summary>
       /// Constructor initializing the matrix with the provided float[] array
       /// </summary>
       /// <param name="y">the height</param>
       /// <param name="x">the width</param>
       /// <param name="data">the raw column-major data to be given to the EMatrix</param>
       public EMatrix(int y, int x, float[] data)
       {
           this.data = Array.ConvertAll<float, double>(data, item => (double)item);
           this.x = x;
           this.y = y;
       }


       /// <summary>
       /// Copy constructor creating a deep copy of the given EMatrix object
       /// </summary>
       /// <param name="t">object to copy</param>
       public EMatrix(EMatrix t)
       {
           x = t.x;
           y = t.y;
           data = (double[])t.data.Clone();
       }

       /// <summary>
       /// Copy constructor creating a deep copy of the given 3 x 3 <see cref="EMatrix3D"/> object
       /// </summary>
       /// <param name="mat">object to copy</param>
       public EMatrix(EMatrix3D mat)
       {
           // EMatrix3D is copied through insert, which writes element (i, j) of mat to this[i, j].
           x = y = 3;
           data = new double[3 * 3];
           insert(0, 0, mat);
       }

       /// <summary>
       /// copy constructor for converting and <see cref="EVector3D"/>
       /// </summary>
       /// <param name="vector">vector to copy</param>
       /// <param name="row">points out if vector is row vector, otherwise column vector</param>
       public EMatrix(EVector3D vector, bool row = true)
       {
           // Both orientations share the same three values, because row-major storage of a 1x3 and
           // a 3x1 is identical.
           if (row)
           {
               x = 3;
               y = 1;
               data = new double[] {vector.x, vector.y, vector.z};
           }
           else
           {
               x = 1;
               y = 3;
               data = new double[] {vector.x, vector.y, vector.z};
           }
       }

       /// <summary>
       /// Check if two matrices are identical (or atleast within a threshold)
       /// </summary>
       /// <param name="obj">matrix to compare with</param>
       /// <param name="tolerance">error threshold for the comparison</param>
       /// <returns>true if the two matrices are equal, false otherwise</returns>
       public bool EqualsAbs(EMatrix obj, double tolerance)
       {
           if(obj.x != x || obj.y != y)
               return false;

           for (int i = 0; i < obj.Y; i++)
           {
               for (int j = 0; j < obj.X; j++)
               {
                   // Magnitudes are compared rather than signed values, so 2 and -2 count as equal
                   // here.
                   if (Math.Abs(Math.Abs(this[i, j]) - Math.Abs(obj[i, j])) > tolerance) return false;
               }
           }

           return true;
       }

        /// <summary>
        /// Check if two matrices are identical (or atleast within a threshold)
        /// </summary>
        /// <param name="obj">matrix to compare with</param>
        /// <param name="tolerance">error threshold for the comparison</param>
        /// <returns>true if the two matrices are equal, false otherwise</returns>
        public bool Equals(EMatrix obj, double tolerance = double.Epsilon)
        {
            if (obj.x != x || obj.y != y)
                return false;


            for (int i = 0; i < this.data.Length; i++)
            {
                if (Math.Abs(data[i] - obj.data[i]) > tolerance) return false;
            }

            return true;
        }

        /// <summary>
        /// Identity matrix or eye matrix generator
        /// </summary>
        /// <param name="n">size of the nxn identity matrix</param>
        /// <example>EMatrix eye3 = EMatrix.Eye(3);</example>
        /// <returns>the identity matrix with size n</returns>
        public static EMatrix Eye(int n)
        {
            EMatrix result = new EMatrix(n, n);

            // A stride of n+1 in the row-major array visits only the diagonal. For n = 3, it sets
            // indices 0, 4 and 8.
            for (int i = 0; i < result.data.Length; i+=n+1)
            {
                result.data[i] = 1;
            }

            return result;
        }

        /// <summary>
        /// Matlab/NumPy style ones matrix generator
        /// </summary>
        /// <param name="y">number of rows</param>
        /// <param name="x">number of columns</param>
        /// <example>EMatrix ones2x4 = EMatrix.Ones(2, 4);</example>
        /// <returns>a ones initialized matrix</returns>
        public static EMatrix Ones(int y, int x)
        {
            EMatrix result = new EMatrix(y, x);
            result.fill(1);

            return result;
        }

        /// <summary>
        /// Numpy style zeros matrix generator
        /// </summary>
        /// <param name="y">number of rows</param>
        /// <param name="x">number of columns</param>
        /// <example>EMatrix zeros2x8 = EMatrix.Zeros(2, 8);</example>
        /// <returns>a zeros initialized matrix</returns>
        public static EMatrix Zeros(int y, int x)
        {
            EMatrix result = new EMatrix(y, x);
            result.fill(0);

            return result;
        }
        /// <summary>
        /// Matlab style arange operator
        /// </summary>
        /// <param name="start">the start value of the arange</param>
        /// <param name="stop">the stop(/end) value of the arange</param>
        /// <param name="step">the step size of the arange</param>
        /// <example>EMatrix from1to10 = EMatrix.Arange(1, 10);</example>
        /// <returns>a range of values initializing the matrix</returns>
        public static EMatrix Arange(int start, int stop, int step = 1)
        {
            // The length is ceil((stop - start) / step), so stop itself is excluded. Arange(1, 10)
            // gives 1 to 9, which is 9 entries. A step that does not point from start toward stop
            // makes the length zero or negative.
            EMatrix result = new EMatrix((int)Math.Ceiling((stop - start) / (double)step), 1);
            int j = start;
            for (int i = 0; i < result.data.Length; i++)
            {
                if(j > stop)
                    break;
                result.data[i] = j;
                j += step;
            }

            return result;
        }

        /// <summary>
        /// Matlab style arange operator
        /// </summary>
        /// <param name="start">the start value of the arange</param>
        /// <param name="stop">the stop(/end) value of the arange</param>
        /// <param name="step">the step size of the arange</param>
        /// <example>EMatrix from1to10 = EMatrix.Arange(1, 10, 0.2);</example>
        /// <returns>a range of values initializing the matrix</returns>
        public static EMatrix Arange(double start, double stop, double step = 1)
        {
            // Arange(0, 1, 0.2) gives ceil(5) = 5 entries: 0, 0.2, 0.4, 0.6 and 0.8. Rounding in
            // the division can add or drop one element.
            EMatrix result = new EMatrix((int)Math.Ceiling((stop - start) / step), 1);
            double j = start;
            for (int i = 0; i < result.data.Length; i++)
            {
                if (j > stop)
                    break;
                result.data[i] = j;
                j += step;
            }

            return result;
        }

        /// <summary>
        /// Stack the given matrices along their X-axes, in other words increasing the dimensionality
        /// in X, while Y remains constant
        /// </summary>
        /// <param name="matrices">vector of matrices</param>
        /// <returns></returns>
        public static EMatrix StackX(List<EMatrix> matrices)
        {
            // An empty list throws when matrices[0] is read.
            int newX = 0;
            int newY = matrices[0].Y;

            foreach (EMatrix matrix in matrices)
            {
                newX += matrix.X;
                if (matrix.Y != newY)
                    throw new InvalidDataException("All EMatrix objects should all have identical Y-dimensions to be stackable along their X-axes.");
            }

            EMatrix this_ = new EMatrix(newY, newX);
            int offset = 0;
            for (int i = 0; i < matrices.Count; ++i)
            {
                for (int j = 0; j < newY; j++)
                {
                    for (int k = 0; k < matrices[i].X; k++)
                    {
                        this_[j, offset + k] = matrices[i][j, k];
                    }
                }

                offset += matrices[i].X;
            }

            return this_;
        }


        /// <summary>
        /// Stack the given matrices along their Y-axes, in other words increasing the dimensionality
        /// in Y, while X remains constant
        /// </summary>
        /// <param name="matrices">vector of matrices</param>
        /// <returns></returns>
        public static EMatrix StackY(List<EMatrix> matrices)
        {
            int newY = 0;
            int newX = matrices[0].X;

            List<double> newData = new List<double>();
            for (int i = 0; i < matrices.Count; ++i)
            {
                newY += matrices[i].Y;

                if (matrices[i].X != newX)
                    throw new InvalidDataException("All EMatrix objects should all have identical X-dimensions to be stackable along their Y-axes.");

                // Because storage is row-major, stacking along Y is just concatenation of the flat
                // arrays. No index arithmetic is needed.
                newData.AddRange(matrices[i].data);
            }

            return new EMatrix(newY, newX, newData.ToArray());
        }

        /// <summary>
        /// Stack the given matrices in a block diagonal manner
        /// </summary>
        /// <param name="matrices">vector of matrices</param>
        /// <returns></returns>
        public static EMatrix BlkDiag(List<EMatrix> matrices)
        {
            int newY = 0;
            int newX = 0;

            for (int i = 0; i < matrices.Count; ++i)
            {
                newX += matrices[i].X;
                newY += matrices[i].Y;
            }

            EMatrix this_ = Zeros(newY, newX);

            int offsetX = 0;
            int offsetY = 0;

            for (int i = 0; i < matrices.Count; ++i)
            {
                // Each block goes on the diagonal at the running offsets. Everything off the
                // diagonal stays zero from Zeros.
                this_.block(matrices[i].Y, matrices[i].X)[offsetY, offsetX] = matrices[i];

                offsetX += matrices[i].X;
                offsetY += matrices[i].Y;
            }

            return this_;
        }

        /// <summary>
        /// Matrix addition operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="matB">The right hand operand</param>
        /// <returns>Returns the sum of the two matrices</returns>
        public static EMatrix operator +(EMatrix matA, EMatrix matB)
        {
            EMatrix result = new EMatrix(matA);

            for (int i=0;i< result.data.Length; i++)
            {
                // matB is reused cyclically over matA's flat data. For example, a 2x3 matrix plus
                // a 1x3 matrix adds that row to both rows. The result always has matA's shape.
                result.data[i] = result.data[i] + matB.data[i % matB.data.Length];
            }

            return result;
        }

        /// <summary>
        /// Matrix subtraction operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="matB">The right hand operand</param>
        /// <returns>Returns the difference of the two matrices</returns>
        public static EMatrix operator -(EMatrix matA, EMatrix matB)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] - matB.data[i % matB.data.Length];
            }

            return result;
        }

        /// <summary>
        /// matrix negation operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <returns>Returns the negated matrix</returns>
        public static EMatrix operator -(EMatrix matA)
        {
            EMatrix result = new EMatrix(matA.y, matA.x);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = -matA.data[i];
            }

            return result;
        }

        /// <summary>
        /// Matrix and scalar addition operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="d">The right hand operand</param>
        /// <returns>Returns the matrix added with the scalar</returns>
        public static EMatrix operator +(EMatrix matA, double d)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] + d;
            }

            return result;
        }

        /// <summary>
        /// Matrix scalar multiplication operator, returns a matrix that is the result of element wise multiplication with the scalar.
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="d">The right hand operand</param>
        /// <returns>Returns the matrix times the scalar</returns>
        public static EMatrix operator *(EMatrix matA, double d)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] * d;
            }

            return result;
        }

        /// <summary>
        /// Scalar matrix multiplication operator, returns a matrix that is the result of element wise multiplication with the scalar.
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="d">The right hand operand</param>
        /// <returns>Returns the matrix times the scalar</returns>
        public static EMatrix operator *(double d, EMatrix matA)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] * d;
            }

            return result;
        }

        /// <summary>
        /// Matrix multiplication operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="matB">The right hand operand</param>
        /// <returns>Returns the multiplied matrix</returns>
        public static EMatrix operator *(EMatrix matA, EMatrix matB)
        {
            // This is the standard row-by-column product. matA.X must equal matB.Y; this is not
            // checked, and an out-of-range index fails at run time.
            EMatrix result = new EMatrix(matA.y, matB.x);

            double[] workingMem = matA.data;
            double[] workingMemB = matB.data;
            double[] workingResult = result.data;

            for (int i = 0; i < matA.y; ++i)
            {
                int offset = matA.x * i;
                int offsetResult = result.x * i;
                for (int k = 0; k < matB.x; k++)
                {
                    double temp = 0;
                    for (int j = 0; j < matA.x; ++j)
                    {
                        temp += workingMem[offset + j] * workingMemB[matB.x * j + k];
                    }
                    workingResult[offsetResult + k] = temp;
                }
            }

            return result;
        }

        /// <summary>
        /// Matrix multiplication
        /// </summary>
        /// <param name="matA"></param>
        /// <param name="matB"></param>
        /// <param name="result"></param>
        public static void matrixMul(EMatrix matA, EMatrix matB, ref EMatrix result)
        {
            double[] workingMem = matA.data;
            double[] workingMemB = matB.data;
            double[] workingResult = result.data;

            for (int i = 0; i < matA.y; ++i)
            {
                int offset = matA.x * i;
                int offsetResult = result.x * i;
                for (int k = 0; k < matB.x; k++)
                {
                    double temp = 0;
                    for (int j = 0; j < matA.x; ++j)
                    {
                        temp += workingMem[offset + j] * workingMemB[matB.x * j + k];
                    }
                    workingResult[offsetResult + k] = temp;
                }
            }
        }

        /// <summary>
        /// efficient computation of transpose(diag(matA * matB)), assumes that matA times matB results into square matrix
        /// </summary>
        /// <param name="matA"></param>
        /// <param name="matB"></param>
        /// <returns></returns>
        public static EMatrix MatrixMulDiag(EMatrix matA, EMatrix matB)
        {
            int m = matA.Y;
            EMatrix result = new EMatrix(m, 1);

            for (int i = 0; i < m; ++i)
            {
                EMatrix product = matA.retrieveBlock(1, matA.X, i, 0) * matB.retrieveBlock(matB.Y, 1, 0, i);
                result.data[i] = product[0, 0];
            }

            return result;
        }

        /// <summary>
        /// Element wise multiplication operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="matB">The right hand operand</param>
        /// <returns>Returns the element wise multiplied matrix</returns>
        public static EMatrix ElementMul(EMatrix matA, EMatrix matB)
        {
            EMatrix result = new EMatrix(matA);

            for (int j = 0; j < matA.Y; ++j)
            {
                for (int i = 0; i < matA.X; ++i)
                {
                    // The indices wrap per axis, so a 1xX or Yx1 matB is broadcast across matA.
                    // The result keeps matA's shape.
                    result[j, i] *= matB[j % matB.Y,  i % matB.X];
                }
            }

            return result;
        }

        /// <summary>
        /// Scalar matrix division operator (matrix elements divided by scalar)
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="d">The right hand operand</param>
        /// <returns>Returns the scalar divided matrix</returns>
        public static EMatrix operator /(EMatrix matA, double d)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] / d;
            }

            return result;
        }

        /// <summary>
        /// scalar matrix division operator (scalar divided by matrix elements)
        /// </summary>
        /// <param name="matA">The right hand operand</param>
        /// <param name="d">The left hand operand</param>
        /// <returns>Returns the scalar divided by the matrix elements</returns>
        public static EMatrix operator /(double d, EMatrix matA)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = d / result.data[i];
            }

            return result;
        }

        /// <summary>
        /// Matrix matrix (element wise) division operator
        /// </summary>
        /// <param name="matA">The left hand operand</param>
        /// <param name="matB">The right hand operand</param>
        /// <returns>Returns the element wise divided matrix</returns>
        public static EMatrix operator /(EMatrix matA, EMatrix matB)
        {
            EMatrix result = new EMatrix(matA);

            for (int i = 0; i < result.data.Length; i++)
            {
                result.data[i] = result.data[i] / matB.data[i % matB.data.Length];
            }

            return result;
        }

        /// <summary>
        /// Indexer, retrieving and setting individual elements in the matrix
        /// </summary>
        /// <param name="y">the row index</param>
        /// <param name="x">the column index</param>
        /// <example>double retrievedValue = matA[y, x];</example>
        /// <example>matA[y, x] = 0.5;</example>
        /// <returns>a single element in the matrix</returns>
        public double this[int y, int x = 0]
        {
            // Storage is row-major: element (y, x) lives at y * X + x. In a 2x3 matrix, (1, 2) is
            // data[5]. No bounds check against X is made, so a column index beyond the width
            // silently reads into the next row.
            get { return data[this.x * y + x]; }
            set { data[this.x * y + x] = value; }
        }

        /// <summary>
        /// Resizes the given matrix
        /// </summary>
        /// <param name="newY">new y dimension</param>
        /// <param name="newX">new x dimension</param>
        /// <example>matA.resize(10, 4);</example>
        public void resize(int newY, int newX)
        {
            // The overlapping top-left region is kept and newly added cells are zero. Shrinking
            // discards the rows and columns beyond the new size.
            int minX = X, minY = Y;
            if (newY < minY) minY = newY;
            if (newX < minX) minX = newX;
            double[] newData = new double[newY * newX];
            int j, i;
            for (j = 0; j < minY; j++)
                for (i = 0; i < minX; i++)
                    newData[i + j * newX] = this[j, i];
            data = newData;
            x = newX;
            y = newY;
        }

        /// <summary>
        /// Matrix diagnoal retreivel
        /// </summary>
        /// <param name="m">the matrix whos diagonal to retrieve</param>
        /// <returns>an m x 1 matrix containing the diagonal of the given m x m matrix</returns>
        public static EMatrix Diag(EMatrix m)
        {
            // For non-square input, the length is the smaller dimension. A 2x5 matrix gives a 2x1
            // result.
            int n = Math.Min(m.X, m.Y);
            EMatrix r = new EMatrix(n, 1);
            for (int i = 0; i < n; i++)
                r[i, 0] = m[i, i];
            return r;
        }

        /// <summary>
        /// Transforms a 3 vector into its corresponding 3D skew matrix, used for cross products, for instance the rotation part of a twist vector
        /// </summary>
        /// <returns>A 3x3 skew (lie algebra) matrix</returns>
        public EMatrix skew()
        {
            EMatrix result = new EMatrix(3, 3);

            double[] data = new double[3];
            // Each component is wrapped into the range minus pi to pi before it goes into the
            // matrix. The offset of 21 pi keeps the dividend positive for inputs above minus 21
            // pi, since the C# % operator keeps the sign of the dividend. For example, 4 becomes 4
            // - 2 pi, about -2.283.
            data[0] = (this.data[0] + System.Math.PI * 7 * 3) % (2 * System.Math.PI) - System.Math.PI;
            data[1] = (this.data[1] + System.Math.PI * 7 * 3) % (2 * System.Math.PI) - System.Math.PI;
            data[2] = (this.data[2] + System.Math.PI * 7 * 3) % (2 * System.Math.PI) - System.Math.PI;

            // The layout is the row-major cross-product matrix [0, -c, b; c, 0, -a; -b, a, 0].
            // Multiplying it by a vector v gives (a, b, c) x v.
            result.data[0] = 0.0;  result.data[1] = -data[2]; result.data[2] = data[1];
            result.data[3] = data[2];  result.data[4] = 0;     result.data[5] = -data[0];
            result.data[6] = -data[1]; result.data[7] = data[0]; result.data[8] = 0.0;

            return result;
        }

        /// <summary>
        /// Apply an operation in element-wise fashion to the matrix
        /// </summary>
        /// <param name="operation">the function to be applied element-wise, example: example.ApplyOperationElementWise((double d) => d+1)</param>
        public void ApplyOperationElementWise(Func<double, double> operation)
        {
            for (int i = 0; i < this.data.Length; i++)
            {
                this.data[i] = operation(this.data[i]);
            }
        }

        /// <summary>
        /// Apply an operation in element-wise fashion to the diagonal of the matrix. Notice that the matrix doesn't need square dimensionality for this operation.
        /// </summary>
        /// <param name="operation">the function to be applied element-wise, example: example.ApplyOperationElementWise((double d) => d+1)</param>
        public void ApplyOperationElementWiseDiagonal(Func<double, double> operation)
        {
            int len = Math.Min(this.X, this.Y);

            // The stride X+1 walks the diagonal in row-major storage. n bounds it to min(X, Y), so
            // wide or tall matrices work.
            for (int i = 0, n = 0; n < len; i+=this.X+1, n++)
            {
                this.data[i] = operation(this.data[i]);
            }
        }

        /// <summary>
        /// Compute the element-wise exponential matrix
        /// </summary>
        /// <param name="m">the input matrix to be exponentiated</param>
        /// <returns>the exponential matrix, e.g., Matlabs Y=exp(X)</returns>
        public static EMatrix Exp(EMatrix m)
        {
            EMatrix result = new EMatrix(m);
            result.ApplyOperationElementWise((d) => Math.Exp(d));
            return result;
        }

        /// <summary>
        /// Compute the element-wise logarithmic matrix
        /// </summary>
        /// <param name="m">the input matrix to be logarithmed</param>
        /// <returns>the logarithmic matrix, e.g., Matlabs Y=log(X)</returns>
        public static EMatrix Log(EMatrix m)
        {
            EMatrix result = new EMatrix(m);
            result.ApplyOperationElementWise((d) => Math.Log(d));
            return result;
        }

        /// <summary>
        /// Matrix exponential
        /// </summary>
        /// <param name="n">Maximum number of iterations</param>
        /// <returns>the exponential matrix</returns>
        public EMatrix ExpMatrix(int n = 200) //Maximum number of iterations
        {
            double ifactorial = 1.0;
            EMatrix X_2 = new EMatrix(this);
            EMatrix M2 = new EMatrix(this);
            EMatrix result = EMatrix.Eye(y);

            result = result + X_2;

            for (int i = 2; i < n; ++i)
            {
                ifactorial /= i;
                X_2 = X_2 * M2;
                // The convergence test uses the magnitude of the newest term, not of the running
                // sum.
                var D2 = X_2.absMax() * ifactorial;
                result += X_2 * ifactorial;

                if (D2 < 1.0e-30)
                {
                    return result;
                }
            }

            return result;
        }
        /// <summary>
        /// the length/euclidean norm of the matrix interpretted as a vector
        /// </summary>
        /// <returns>the scalar l2 norm of the matrix</returns>
        public double l2norm()
        {
            double result = 0.0;
            for (int i = 0; i < this.y; ++i)
            {
                for (int j = 0; j < this.x; ++j)
                {
                    result += this[i, j]*this[i,j];
                }
            }

            return Math.Sqrt(result);
        }

        /// <summary>
        /// This advances seq to the next permutation in lexicographic order and returns false after
        /// the last one. swaps counts the element exchanges, so its parity equals the parity of the
        /// permutation.
        /// </summary>
        static bool nextPermutation(int[] seq, ref int swaps)
        {
            int len = seq.Length;
            int i = len-2;
            for(; i >= 0; i--)
                if(seq[i] < seq[i+1])
                    break;

            if( i < 0 )
                return false;

            int j = len - 1;
            for(; j >= 0; j--)
            {
                if (seq[i] < seq[j])
                    break;
            }

            int temp = seq[i];
            seq[i] = seq[j];
            seq[j] = temp;
            swaps++;

            i++;
            j = len-1;

            // Reversing the tail uses one exchange per pair. Each exchange counts toward swaps, so
            // the sign of the next term stays correct.
            for(; i < j; i++, j--)
            {
                temp = seq[i];
                seq[i] = seq[j];
                seq[j] = temp;
                swaps++;
            }

            return true;
        }

        /// <summary>
        /// determinant of the matrix
        /// </summary>
        /// <returns>the scalar determinant of the given matrix</returns>
        public double det()
        {
            // Sizes 1 to 3 use closed forms. Larger sizes fall back to the Leibniz sum over all n!
            // permutations; n = 8 already means 40320 products.
            if (this.x == 1)
                return this.data[0];
            if (this.x == 2)
                return this.data[0] * this.data[3] - this.data[1] * this.data[2];
            if (this.x == 3)
                return
                     this.data[0] * (this.data[4] * this.data[8] - this.data[5] * this.data[7])
                   - this.data[1] * (this.data[3] * this.data[8] - this.data[5] * this.data[6])
                   + this.data[2] * (this.data[3] * this.data[7] - this.data[4] * this.data[6]);


            int[] seq = new int[this.x];
            double result = 0.0;
            int swaps = 0;

            int i;
            for (i=0;i<this.x;i++)
                seq[i] = i;

            do
            {
                double product = 1.0;
                for(i=0;i<this.y;i++)
                {
                    // Each term takes one element from every column i, at row seq[i]. Its sign
                    // comes from the parity of swaps.
                    product *= this[seq[i], i];
                }

                if((swaps & 1) == 1)
                {
                    result -= product;
                }
                else
                {
                    result += product;
                }
            } while (nextPermutation(seq, ref swaps));

            return result;
        }

        /// <summary>
        /// Transpose t of the matrix
        /// </summary>
        /// <returns>the transposed matrix</returns>
        public EMatrix t()
        {
            // This walks the source column by column, stepping by X, so the output is the
            // transpose written out in row-major order.
            double[] t_data = new double[x*y];
            int offset = 0;
            for (int i = 0; i < x; ++i)
            {
                int j = i;
                for (int k = 0; k < y; ++k)
                {
                    t_data[offset++] = data[j];
                    j += x;
                }
            }

            return new EMatrix(x, y, t_data);
        }

        /// <summary>
        /// Sum along a dimension in the matrix
        /// </summary>
        /// <param name="mat">to be aggregated matrix</param>
        /// <param name="aggregateX">if true, matrix is aggregated along its X-axis, otherwise along is Y-axis</param>
        /// <returns>y//1, 1//x aggregated matrix along the specified dimension</returns>
        public static EMatrix Sum(EMatrix mat, bool aggregateX = true)
        {
            EMatrix this_;
            if (aggregateX)
                this_ = new EMatrix(mat.Y, 1);
            else
                this_ = new EMatrix(1, mat.X);

            this_.fill(0);

            for (int i = 0; i < mat.data.Length; ++i)
            {
                this_.data[aggregateX ? i / mat.X : i % mat.X] += mat.data[i];
            }


            return this_;
        }

        /// <summary>
        /// Sum over all the entries in the matrix
        /// </summary>
        /// <param name="mat">to be agravated matrix</param>
        /// <returns>a scalar equal to the sum of the elements of mat</returns>
        public static double Sum(EMatrix mat)
        {
            return mat.data.Sum();
        }

        /// <summary>
        /// Mean along a dimension in the matrix
        /// </summary>
        /// <param name="mat">to be aggregated matrix</param>
        /// <param name="aggregateX">if true, matrix is aggregated along its X-axis, otherwise along is Y-axis</param>
        /// <returns>y//1, 1//x aggregated matrix along the specified dimension</returns>
        public static EMatrix Mean(EMatrix mat, bool aggregateX = true)
        {
            EMatrix this_ = Sum(mat, aggregateX);
            // The divisor is the number of elements folded into each output entry. For a 4x3
            // matrix reduced to a 4x1 result, that is 12 / 4 = 3.
            this_ = this_ / (mat.data.Length / this_.data.Length);
            return this_;
        }

        /// <summary>
        /// Matrix wise argmax operation, aggregates the x indices with the maximum value along a certain dimension
        /// </summary>
        /// <param name="mat">The matrix to find the argmaxes of</param>
        /// <param name="aggregateX">if true, resulting argmax matrix is aggregated along its X-axis (i.e., only one value per Y). Otherwise, it is aggregated along is Y-axis</param>
        /// <returns>a vector with indices to the maximum values, aggregated such that parameter: aggregate</returns>
        public static EMatrix ArgMax(EMatrix mat, bool aggregateX = true)
        {
            EMatrix argmax;
            double curMax;

            if (aggregateX)
            {
                argmax = Zeros(mat.Y, 1);

                for (int ii = 0; ii < mat.Y; ii++)
                {
                    // Starting at negative infinity means any finite value wins the first
                    // comparison. The strict less-than keeps the first index when values tie. A
                    // row containing only NaN reports index 0.
                    curMax = double.NegativeInfinity;
                    for (int jj = 0; jj < mat.X; jj++)
                    {
                        if (curMax < mat[ii, jj])
                        {
                            argmax.data[ii] = jj;
                            curMax = mat[ii, jj];
                        }
                    }
                }
            }
            else
            {
                argmax = Zeros(1, mat.X);

                for (int jj = 0; jj < mat.X; jj++)
                {
                    curMax = double.NegativeInfinity;
                    for (int ii = 0; ii < mat.Y; ii++)
                    {
                        if (curMax < mat[ii, jj])
                        {
                            argmax.data[jj] = ii;
                            curMax = mat[ii, jj];
                        }
                    }
                }
            }

            return argmax;
        }


        /// <summary>
        /// Matrix wise argmin operation, aggregates the x indices with the minimum value along a certain dimension.
        /// </summary>
        /// <param name="mat">The matrix to find the argmins of</param>
        /// <param name="aggregateX">if true, resulting argmin matrix is aggregated along its X-axis (i.e., only one value per Y). Otherwise, it is aggregated along is Y-axis</param>
        /// <returns>a vector with indices to the minimum values, aggregated such that parameter: aggregate</returns>
        public static EMatrix ArgMin(EMatrix mat, bool aggregateX = true)
        {
            EMatrix argmin;
            double curMin;

            if (aggregateX)
            {
                argmin = Zeros(mat.Y, 1);

                for (int ii = 0; ii < mat.Y; ii++)
                {
                    // With the strict greater-than, ties keep the first index.
                    curMin = double.PositiveInfinity;
                    for (int jj = 0; jj < mat.X; jj++)
                    {
                        if (curMin > mat[ii, jj])
                        {
                            curMin = mat[ii, jj];
                            argmin.data[ii] = jj;
                        }
                    }
                }
            }
            else
            {
                argmin = Zeros(1, mat.X);

                for (int jj = 0; jj < mat.X; jj++)
                {
                    curMin = double.PositiveInfinity;
                    for (int ii = 0; ii < mat.Y; ii++)
                    {
                        if (curMin > mat[ii, jj])
                        {
                            curMin = mat[ii, jj];
                            argmin.data[jj] = ii;
                        }
                    }
                }
            }

            return argmin;
        }

        /// <summary>
        /// Return largest element in the matrix
        /// </summary>
        /// <returns>largest element of this</returns>
        public double absMax()
        {
            // Starting from 0 means an empty matrix returns 0. The result is the largest absolute
            // value, not the largest signed value.
            double result = 0.0;
            int i;
            for (i = 0; i < x * y; ++i)
            {
                double a = data[i] > 0 ? data[i] : -data[i];
                if (a > result) result = a;
            }
            return result;
        }

        /// <summary>
        /// insert a smaller matrix into the matrix at a desired position
        /// </summary>
        /// <param name="y">the y u=index of the upper left of the submatrix</param>
        /// <param name="x">the x u=index of the upper left of the submatrix</param>
        /// <param name="m">the matrix to insert</param>
        /// <example>bigMat.insert(250, 231, matToInsert);</example>
        public void insert(int y,int x, EMatrix m)
        {
            int jj, ii;
            int offset = 0;
            // tOffset starts at the row-major index of (y, x). After each source row it skips the
            // X - m.X columns that lie outside the inserted block. m must fit inside this matrix.
            int tOffset = x + (y * this.x);
            for (jj = 0; jj < m.y; ++jj)
            {
                for (ii = 0; ii < m.x; ++ii)
                {
                    data[tOffset++] = m.data[offset++];
                }
                tOffset += (this.x - m.x);
            }
        }

        /// <summary>
        /// insert a smaller matrix into the matrix at a desired position
        /// </summary>
        /// <param name="y">the y u=index of the upper left of the submatrix</param>
        /// <param name="x">the x u=index of the upper left of the submatrix</param>
        /// <param name="m">the rotation matrix to insert</param>
        /// <example>bigMat.insert(250, 231, rot);</example>
        public void insert(int y, int x, EMatrix3D m)
        {
            for (int j = 0; j < 3; ++j)
            {
                for (int i = 0; i < 3; ++i)
                {
                    // The loops run over j and then i, but the target is still this[row i, column
                    // j]. The 3x3 block lands with its top-left corner at (y, x).
                    this[i + y, j + x] = m[i, j];
                }
            }
        }

        /// <summary>
        /// Fills the entire matrix with the provided value.
        /// </summary>
        /// <param name="val">The value to be filled into the matrix</param>
        /// <example>matrix.fill(0.0);</example>
        public void fill(double val)
        {
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = val;
            }
        }

        /// <summary>
        /// gets a submatrix from the matrix
        /// </summary>
        /// <param name="y_off">the y u=index of the upper left of the submatrix</param>
        /// <param name="dy">the height of the submatrix</param>
        /// <param name="x_off">the x u=index of the upper left of the submatrix</param>
        /// <param name="dx">the width of the submatrix</param>
        /// <example>EMatrix subMat = bigMat.range(250,50, 231,124);</example>
        /// <returns>the requested submatrix</returns>
        public EMatrix range(int y_off, int dy, int x_off, int dx)
        {
            EMatrix m = new EMatrix(dy, dx);
            int jj, ii;
            int mOffset = 0;
            // range takes offset/size pairs, while retrieveBlock takes sizes first. The arguments
            // are in a different order even though the result is the same.
            int tOffset = x * y_off + x_off;
            for (jj = 0; jj < dy; ++jj)
            {
                for (ii = 0; ii < dx; ++ii)
                {
                    m.data[mOffset++] = data[tOffset++];
                }
                tOffset += x - dx;
            }

            return m;
        }

        /// <summary>
        /// gets a matrix block from the matrix
        /// </summary>
        /// <param name="numRows">height of the block</param>
        /// <param name="numCols">width of the block</param>
        /// <returns>a block of the parent EMatrix</returns>
        public EMatrixBlock block(int numRows, int numCols)
        {
            return new EMatrixBlock(this, numRows, numCols);
        }

        /// <summary>
        /// gets a submatrix from the matrix
        /// </summary>
        /// <param name="numRows">height of the submatrix</param>
        /// <param name="numCols">width of the submatrix</param>
        /// <param name="startRow">the y u=index of the upper left of the submatrix</param>
        /// <param name="startCol">the x u=index of the upper left of the submatrix</param>
        /// <example>EMatrix subMat = bigMat.retrieveBlock(50, 124, 250, 231);</example>
        /// <returns>submatrix starting at (startRow, startCol) and has dimensionality (numRows, numCols)</returns>
        public EMatrix retrieveBlock(int numRows, int numCols, int startRow, int startCol)
        {
            EMatrix result = new EMatrix(numRows, numCols);

            for (int j = startRow; j < numRows + startRow; j++)
            {
                for (int k = startCol; k < numCols + startCol; k++)
                {
                    result[j - startRow, k - startCol] = this[j, k];
                }
            }

            return result;
        }

        /// <summary>
        /// assigns a subMatrix in the matrix
        /// </summary>
        /// <param name="matrix">source matrix to assign from</param>
        /// <param name="numRows">height of the subMatrix</param>
        /// <param name="numCols">width of the subMatrix</param>
        /// <param name="startRow">the y u=index of the upper left of the submatrix</param>
        /// <param name="startCol">the x u=index of the upper left of the submatrix</param>
        /// <example>bigMat.assignBlock(subMat, 50, 124, 250, 231);</example>
        public void assignBlock(EMatrix matrix, int numRows, int numCols, int startRow, int startCol)
        {
            for (int j = 0; j < numRows; j++)
            {
                for (int k = 0; k < numCols; k++)
                {
                    this[j + startRow, k + startCol] = matrix[j, k];
                }
            }
        }

        /// <summary>
        /// Greate inverse matrix of the matrix
        /// </summary>
        /// <returns>the inverse matrix</returns>
        public EMatrix i()
        {
            // This is Gauss-Jordan elimination with partial pivoting. Row swaps are recorded only
            // in pivots, which holds row start offsets, for example 0, 3, 6 for a 3x3. No data is
            // moved during elimination.
            double[] a = EMatrix.Eye(x).data; // 'a' is used as a temporary container and finally returned as the result
            // 'b' is a clone of 'this' which is used for row operations and is garbled at the end
            double[] b = (double[])data.Clone();
            int i, j, k, i1, pivotRow;
            bool pivoted = false;
            i = j = k = i1 = -1;

            // 'pivots' is n length array that holds the mapping of rows
            // so instead of actually swapping the rows we swap just the indices in 'pivots'
            int[] pivots = new int[x];
            j = 0; while (j < x) { pivots[j] = j * x; ++j; }

            // i -> row, j -> column
            for (j = 0; j < x; j++)
            {
                // Finding pivot row i.e. the row with the max value in column j
                i = j;

                for (i1 = j + 1; i1 < x; i1++)
                {
                    // The largest magnitude in column j becomes the pivot, which limits the growth
                    // of rounding error.
                    if (Math.Abs(b[pivots[i] + j]) < Math.Abs(b[pivots[i1] + j]))
                        i = i1;
                }

                if (i != j)
                { //Pivot
                    i1 = pivots[j];
                    pivots[j] = pivots[i];
                    pivots[i] = i1;

                    pivoted = true;
                }

                pivotRow = pivots[j];
                // Only an exact zero pivot returns null. Nearly singular matrices still return a
                // result, with very large entries.
                if (b[pivotRow + j] == 0) // Zero whole column encountered => not invertible
                    return null;

                double temp = 1 / b[pivotRow + j];
                for (i = j + 1; i < x; i++)
                    b[pivotRow + i] *= temp;
                for (i = 0; i < x; i++)
                    a[pivotRow + i] *= temp;

                // The pivot is set to exactly 1 rather than computed, because the scaling loop
                // above started at j + 1.
                b[pivotRow + j] = 1;


                // Pivoting done. Pivot matrix stored in the 'pivots'


                // Eliminate column j for all rows except the pivot row
                for (i = 0; i < x; i++)
                {
                    if (i != j)
                    {
                        k = pivots[i];
                        temp = b[k + j];
                        // Rows whose entry in column j is already zero are skipped, because
                        // subtracting from them would change nothing.
                        if (b[k + j] != 0)
                        {
                            // Eliminate row k;
                            for (i1 = j + 1; i1 < x; i1++)
                                b[k + i1] -= b[pivotRow + i1] * temp;
                            for (i1 = 0; i1 < x; i1++)
                                a[k + i1] -= a[pivotRow + i1] * temp;
                            b[k + j] = 0;
                        }
                    }
                }
            }

            // The rows of a are still stored at permuted offsets. They are copied into b in
            // logical row order, and b is reused as the output buffer.
            if (pivoted)
            {
                for (j = 0; j < x; j++)
                    Array.Copy(a, pivots[j], b, j * x, x);
                a = b;
            }

            return new EMatrix(x, x, a);
        }

        /// <summary>
        /// the singluar value decomposition
        /// </summary>
        /// <param name="U2">the left singular vectors</param>
        /// <param name="W">the diagonal matrix of singular values</param>
        /// <param name="V">the right singular vectors</param>
        public void SVD(out EMatrix U2, out EMatrix W, out EMatrix V)
        {
            /*			Constructs the singular value decomposition of a matrix A.
                        Given a matrix a[0..m-1][0..n-1], this  routine computes its singular value decomposition,
                        A=UWVT .  The  matrix  U replaces  a on  output.  The  diagonal matrix of singular values W
                        (without its zero elements to be bordered with zeroes if independent parameters are needed)
                        is output as a vector w. The EMatrix V (not the transpose VT) is output as v. m must be greater
                        or equal to n.				*/

            int cols = X;
            int rows = Y;
            int flag, i, inc, its, j, jj, k, l, nm;
            double anorm, c, f, g, h, s, scale, xv, yv, z;

            EMatrix result_1 = new EMatrix(this);
            double[] rv1 = new double[cols];
            double[] w = new double[cols];
            U2 = new EMatrix(rows, cols);
            V = new EMatrix(cols, cols);

            anorm = g = 0.0;
            scale = 0;
            l = nm = 0;

            // This loop does the Householder bidiagonalisation. w collects the diagonal and rv1
            // the superdiagonal. anorm tracks the largest |w[i]| + |rv1[i]| and later serves as
            // the scale for negligibility tests.
            for (i = 0; i < cols; ++i)
            {
                l = i + 1;
                rv1[i] = scale * g;
                g = s = scale = 0.0;
                if (i < rows)
                {
                    for (jj = i; jj < rows; ++jj)
                        scale += Math.Abs(result_1[jj, i]);
                    if (scale != 0.0)
                    {
                        for (jj = i; jj < rows; ++jj)
                        {
                            // Each column is divided by its absolute sum before the squares are
                            // summed, so s cannot overflow or underflow. The column is multiplied
                            // back by scale further down.
                            result_1[jj, i] /= scale;
                            s += result_1[jj, i] * result_1[jj, i];
                        }
                        f = result_1[i, i];
                        // g takes the sign opposite to f. This keeps f - g free of cancellation
                        // when the reflector vector is formed.
                        g = -sign(Math.Sqrt(s), f);
                        h = f * g - s;
                        result_1[i, i] = f - g;
                        for (j = l; j < cols; ++j)
                        {
                            s = 0.0;
                            for (k = i; k < rows; ++k)
                                s += result_1[k, i] * result_1[k, j];
                            f = s / h;
                            for (k = i; k < rows; ++k)
                                result_1[k, j] += f * result_1[k, i];
                        }
                        for (jj = i; jj < rows; ++jj)
                            result_1[jj, i] *= scale;
                    }
                }
                w[i] = scale * g;
                g = s = scale = 0.0;
                if (i < rows && i != cols - 1)
                {
                    for (jj = l; jj < cols; ++jj)
                        scale += Math.Abs(result_1[i, jj]);
                    if (scale != 0.0)
                    {
                        for (jj = l; jj < cols; ++jj)
                        {
                            result_1[i, jj] /= scale;
                            s += result_1[i, jj] * result_1[i, jj];
                        }
                        f = result_1[i, l];
                        g = -sign(Math.Sqrt(s), f);
                        h = f * g - s;
                        result_1[i, l] = f - g;
                        for (jj = l; jj < cols; ++jj)
                        {
                            rv1[jj] = result_1[i, jj] / h;
                        }
                        for (j = l; j < rows; ++j)
                        {
                            s = 0.0;
                            for (jj = l; jj < cols; ++jj)
                            {
                                s += result_1[j, jj] * result_1[i, jj];
                            }
                            for (jj = l; jj < cols; ++jj)
                            {
                                result_1[j, jj] += s * rv1[jj];
                            }
                        }
                        for (jj = l; jj < cols; ++jj)
                        {
                            result_1[i, jj] *= scale;
                        }
                    }
                }
                anorm = Math.Max(anorm, (Math.Abs(w[i]) + Math.Abs(rv1[i])));
            }
            // This builds V from the right-hand Householder transforms, working from the last
            // column back to the first.
            for (i = cols - 1; i >= 0; i--)
            {
                if (i < cols - 1)
                {
                    if (g != 0.0)
                    {
                        for (j = l; j < cols; ++j)
                            V[j, i] = (result_1[i, j] / result_1[i, l]) / g;
                        /* double division to avoid underflow */
                        for (j = l; j < cols; ++j)
                        {
                            s = 0.0;
                            for (k = l; k < cols; ++k)
                                s += result_1[i, k] * V[k, j];
                            for (k = l; k < cols; ++k)
                                V[k, j] += s * V[k, i];
                        }
                    }

                    for (j = l; j < cols; ++j)
                        V[i, j] = V[j, i] = 0.0;
                }
                V[i, i] = 1.0;
                g = rv1[i];
                l = i;
            }
            // This builds U in place inside result_1 from the left-hand transforms. A zero
            // singular value leaves a zeroed column with only the diagonal set to 1.
            for (i = Math.Min(rows, cols) - 1; i >= 0; --i)  /* accumulate U */
            {
                l = i + 1;
                g = w[i];
                for (j = l; j < cols; ++j)
                    result_1[i, j] = 0.0;
                if (g != 0.0)
                {
                    g = 1.0 / g;
                    for (j = l; j < cols; ++j)
                    {
                        s = 0.0;
                        for (k = l; k < rows; ++k)
                            s += result_1[k, i] * result_1[k, j];
                        f = (s / result_1[i, i]) * g;
                        for (k = i; k < rows; ++k)
                            result_1[k, j] += f * result_1[k, i];
                    }
                    for (j = i; j < rows; ++j)
                        result_1[j, i] *= g;
                }
                else
                {
                    for (j = i; j < rows; ++j)
                        result_1[j, i] = 0.0;
                }
                ++result_1[i, i];
            }

            // The QR iteration diagonalises the bidiagonal one singular value at a time, starting
            // from the bottom.
            for (k = cols - 1; k >= 0; --k)
            {
                for (its = 0; its < 30; ++its)
                {
                    flag = 1;
                    for (l = k; l >= 0; --l)
                    {
                        nm = l - 1;
                        // Adding to anorm and comparing with anorm tests whether the term is
                        // negligible relative to anorm, without a fixed epsilon.
                        if ((Math.Abs(rv1[l]) + anorm) == anorm)
                        {
                            flag = 0;
                            break;
                        }
                        if ((Math.Abs(w[nm]) + anorm) == anorm)
                            break;
                    }
                    // When w[l-1] is negligible, the superdiagonal entries from l to k are
                    // cancelled with Givens rotations applied to U.
                    if (flag != 0)
                    {
                        c = (0.0d);
                        s = (1.0);
                        for (i = l; i <= k; ++i)
                        {
                            f = s * rv1[i];
                            rv1[i] = c * rv1[i];
                            if ((Math.Abs(f) + anorm) == anorm)
                                break;
                            g = w[i];
                            h = pythag(f, g);
                            w[i] = h;
                            h = 1.0 / h;
                            c = g * h;
                            s = (-f * h);
                            for (j = 0; j < rows; ++j)
                            {
                                yv = result_1[j, nm];
                                z = result_1[j, i];
                                result_1[j, nm] = yv * c + z * s;
                                result_1[j, i] = z * c - yv * s;
                            }
                        }
                    }
                    z = w[k];
                    if (l == k)
                    {		/* convergence */
                        // Negating w[k] together with column k of V leaves the product U*W*V^T
                        // unchanged.
                        if (z < 0.0)
                        {	/* singular value is made nonnegative */
                            w[k] = -z;
                            for (j = 0; j < cols; ++j)
                                V[j, k] = -V[j, k];
                        }
                        break;
                    }
                    if (its == 50) throw new Exception("ERROR in SVD: Did not converge in 50 iterations");
                    // The shift comes from the bottom 2x2 minor of the bidiagonal. This gives the
                    // sweep its fast convergence.
                    xv = w[l];	/* shift from bottom 2-by-2 minor */
                    nm = k - 1;
                    yv = w[nm];
                    g = rv1[nm];
                    h = rv1[k];
                    f = ((yv - z) * (yv + z) + (g - h) * (g + h)) / (2.0 * h * yv);
                    g = pythag(f, 1.0);
                    f = ((xv - z) * (xv + z) + h * ((yv / (f + sign(g, f))) - h)) / xv;

                    // This is one implicit QR sweep as a chain of Givens rotations. Each rotation
                    // is applied to the columns of V and then of U.
                    c = s = 1.0;
                    for (j = l; j <= nm; ++j)
                    {
                        i = j + 1;
                        g = rv1[i];
                        yv = w[i];
                        h = s * g;
                        g = c * g;
                        z = pythag(f, h);
                        rv1[j] = z;
                        c = f / z;
                        s = h / z;
                        f = xv * c + g * s;
                        g = g * c - xv * s;
                        h = yv * s;
                        yv *= c;
                        for (jj = 0; jj < cols; ++jj)
                        {
                            xv = V[jj, j];
                            z = V[jj, i];
                            V[jj, j] = xv * c + z * s;
                            V[jj, i] = z * c - xv * s;
                        }
                        z = pythag(f, h);
                        w[j] = z;
                        if (z != 0.0)
                        {
                            z = 1.0 / z;
                            c = f * z;
                            s = h * z;
                        }
                        f = (c * g) + (s * yv);
                        xv = (c * yv) - (s * g);
                        for (jj = 0; jj < rows; ++jj)
                        {
                            yv = result_1[jj, j];
                            z = result_1[jj, i];
                            result_1[jj, j] = yv * c + z * s;
                            result_1[jj, i] = z * c - yv * s;
                        }
                    }
                    rv1[l] = 0.0;
                    rv1[k] = f;
                    w[k] = xv;
                }
            }

            // order singular values
            inc = 1;
            double[] tmpu = new double[rows];
            double[] tmpv = new double[cols];
            do
            {
                inc *= 3;
                inc++;
            }
            while (inc <= cols);
            do
            {
                inc /= 3;
                for (k = inc; k < cols; ++k)
                {
                    xv = w[k];
                    for (jj = 0; jj < rows; ++jj)
                        tmpu[jj] = result_1[jj, k];
                    for (jj = 0; jj < cols; ++jj)
                        tmpv[jj] = V[jj, k];
                    j = k;
                    // The break on j < inc stops w[j - inc] from reading below index 0.
                    while (w[j - inc] < xv)
                    {
                        w[j] = w[j - inc];
                        for (jj = 0; jj < rows; ++jj)
                            result_1[jj, j] = result_1[jj, j - inc];
                        for (jj = 0; jj < cols; ++jj)
                            V[jj, j] = V[jj, j - inc];

                        j -= inc;
                        if (j < inc) break;
                    }
                    w[j] = xv;
                    for (jj = 0; jj < rows; ++jj)
                        result_1[jj, j] = tmpu[jj];
                    for (jj = 0; jj < cols; ++jj)
                        V[jj, j] = tmpv[jj];
                }
            }
            while (inc > 1);

            //Check for negative signs
            for (k = 0; k < cols; ++k)
            {
                flag = 0;
                for (i = 0; i < rows; ++i)
                {
                    if (result_1[i, k] < 0)
                        flag++;
                }
                for (j = 0; j < cols; ++j)
                {
                    if (V[j, k] < 0)
                        flag++;
                }
                if (flag > (rows + cols) / 2)
                {
                    for (i = 0; i < rows; ++i)
                        result_1[i, k] = -result_1[i, k];
                    for (j = 0; j < cols; ++j)
                        V[j, k] = -V[j, k];
                }
            }

            int len = cols;
            // W is returned as a full X by X diagonal matrix, not as a vector.
            EMatrix tW = new EMatrix(len, len);
            for (int nnn = 0; nnn < len; nnn++)
                tW[nnn, nnn] = (w[nnn]);

            W = tW;
            U2 = result_1;
        }

        /// <summary>
        /// Performs a general[4] Gaussian row reduced echelon form
        /// of a generic m-by-n EMatrix, augmented with an m element vector, to solve general non-square systems of the
        /// linear equation Ax=b.
        /// </summary>
        /// <param name="matrix">to be reduced matrix</param>
        /// <returns>reduced matrix</returns>
        public static EMatrix rref(EMatrix matrix)
        {
            // The argument is modified in place and returned. Callers that need the original must
            // pass a copy.
            int current = 0; int row_size = matrix.Y; int column_size = matrix.X;

            for (int row = 0; row < row_size; row++)
            {
                if (current >= column_size) break; // we are done

                int i = row;

                // This scans down for a row with a nonzero entry in the current column. If the
                // whole column is zero, it moves on to the next column. The inner break stops at
                // the last column so that the index stays in range.
                while (matrix[i, current] == 0)
                {
                    i++;
                    if (i == row_size) { i = row; current++; if (column_size == current) { current--; break; } }
                } // change the rows

                for (int ii = 0; ii < column_size; ii++)
                {
                    double tmp = matrix[row, ii];
                    matrix[row, ii] = matrix[i, ii];
                    matrix[i, ii] = tmp;
                }

                // Divide the current row with its current value
                double val = matrix[row, current];
                // Make sure that the value is not zero (can only happen to the last value of a square EMatrix)
                // If that is the case then we cant divide, case handled further below
                if (val != 0)
                {// Divide only if the value is not zero
                    for (int ii = 0; ii < column_size; ii++) matrix[row, ii] /= val;
                }

                // Subtract other rows according to the pivot row and source row
                for (int i2 = 0; i2 < row_size; i2++)
                {
                    if (i2 != row)
                    {
                        // dividor is read before the row update, because the loop below overwrites
                        // matrix[i2, current].
                        double dividor = matrix[i2, current];
                        for (int j = 0; j < column_size; j++) matrix[i2, j] -= dividor * matrix[row, j];
                    }
                }

                // Move the column
                current++;
            }

            return matrix;
        }


        /// <summary>
        /// Rows are separated by newlines, and each value is followed by ", " with six decimals in
        /// invariant culture, so the output does not depend on the locale.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            int counter = 0;
            foreach(double d in this.GetData())
            {
                if (counter % this.X == 0 && counter != 0)
                    result += Environment.NewLine;
                result += String.Format(CultureInfo.InvariantCulture, "{0:0.000000}", d);
                result += ", ";
                counter++;
            }
            return result;
        }

        /// <summary>
        /// Computes the pseudo inverse.
        /// Pseudo inverse where small singular values are limited to zero.
        /// </summary>
        /// <param name="input">the input matrix</param>
        /// <param name="precision">values smaller than precision are set to zero</param>
        /// <returns>the pseudo inverse</returns>
        public static EMatrix pinv(EMatrix input, double precision = double.Epsilon)
        {
            EMatrix U, W, V;
            input.SVD(out U, out W, out V);

            int n = Math.Min(W.X, W.Y);

            // tempW refers to the same object as W, so W is modified. Each diagonal entry is read
            // before it is overwritten.
            EMatrix tempW = W;
            for (int i = 0; i < n; ++i)
            {
                if (Math.Abs(W[i, i]) > precision)
                    tempW[i, i] = 1.0 / W[i, i];
                else
                    tempW[i, i] = 0.0;
            }

            // The pseudo-inverse is computed as V * W^-1 * U^T. Singular values at or below
            // precision are treated as zero rather than inverted.
            return V * tempW * U.t();
        }

        //Alternative to Cholesky decomposition
        /// <summary>
        /// Lower triangular decomposition of symmetric matrix using SVD
        /// </summary>
        /// <param name="input">the symmetric matrix to be decomposed</param>
        /// <returns>the llt decomposition</returns>
        public static EMatrix llt(EMatrix input)
        {
            EMatrix U, W, V;
            (0.5 * (input + input.t())).SVD(out U, out W, out V);
            EMatrix tempW = W;

            for (int i = 0; i < W.X; ++i)
            {
                tempW[i, i] = Math.Sqrt(W[i, i]);
            }

            return U * tempW;
        }

        /// <summary>
        /// matrix rank, computed as the number of singular values equal to or greater than the precision threshold
        /// </summary>
        /// <param name="input">the input matrix</param>
        /// <param name="precision">values smaller than precision are set to zero</param>
        /// <returns></returns>
        public static int rank(EMatrix input, double precision = double.Epsilon)
        {
            EMatrix U, W, V;
            input.SVD(out U, out W, out V);

            int n = Math.Min(W.X, W.Y);
            int result = 0;

            for (int i = 0; i < n; ++i)
            {
                // Only values strictly above precision count. A singular value exactly equal to
                // precision is not counted.
                result += Math.Abs(W[i, i]) > precision ? 1 : 0;
            }

            return result;
        }
        #region EMatrix Internals
        /// <summary>
        /// This returns |a| with the sign of b, where b = 0 counts as positive. For example,
        /// sign(3, -1) = -3.
        /// </summary>
        double sign(double a, double b)
        {
            return b >= 0 ? (a >= 0 ? a : -a) : (a >= 0 ? -a : a);
        }

        /// <summary>
        /// This computes sqrt(a^2 + b^2) by factoring out the larger magnitude, so the squares
        /// cannot overflow. pythag(3, 4) = 4 * sqrt(1 + 0.5625) = 5. Both arguments being zero
        /// gives 0 instead of a division by zero.
        /// </summary>
        double pythag(double a, double b)
        {
            double absa, absb;
            absa = Math.Abs(a);
            absb = Math.Abs(b);
            double result = default(double);
            if (absa > absb)
            {
                double ct = absb / absa;
                result = absa * Math.Sqrt(1.0 + ct * ct);
            }
            else
            {
                double ct = absa / absb;
                result = absb == 0 ? 0 : absb * Math.Sqrt(1.0 + ct * ct);
            }
            return result;
        }
        #endregion

        #region Formatted Output and Conversion        
        /// <summary>
        /// Returns the matrix as text, one row per line with tab separated values
        /// </summary>
        public string DebugString()
        {
            string result = "";
            for (int j = 0; j < Y; j++)
            {
                for (int i = 0; i < X; i++)
                    result += this[j, i].ToString("F7") + "\t";
                result += "\n";
            }
            return result;
        }        

        /// <summary>
        /// The output is a 16-element array in the transposed order that OpenGL's column-major
        /// layout expects. A 3x3 matrix is padded with an identity border, and in a 4x4 the last
        /// row is replaced by 0, 0, 0, 1. Non-square input returns null; other square sizes return
        /// all zeros.
        /// </summary>
        public double[] ToGl4DMatrix()
        {
            if (x != y)
                return null;

            double[] result = new double[16];

            if (x == 3)
            {
                result[0] = data[0]; result[1] = data[3]; result[2] = data[6];
                result[4] = data[1]; result[5] = data[4]; result[6] = data[7];
                result[8] = data[2]; result[9] = data[5]; result[10] = data[8];

                result[3] = result[7] = result[11] = result[12] = result[13] = result[14] = 0;
                result[15] = 1;
            }
            else if (x == 4)
            {
                result[0] = data[0]; result[1] = data[4]; result[2] = data[8];
                result[4] = data[1]; result[5] = data[5]; result[6] = data[9];
                result[8] = data[2]; result[9] = data[6]; result[10] = data[10];
                result[12] = data[3]; result[13] = data[7]; result[14] = data[11];

                result[3] = result[7] = result[11] = 0;
                result[15] = 1;
            }

            return result;
        }
        #endregion

        public double[] GetData()
        {
            return data;
        }

       public IEnumerator<double> GetEnumerator()
       {
           return ((IEnumerable<double>)data).GetEnumerator();
       }

       IEnumerator IEnumerable.GetEnumerator()
       {
           return ((IEnumerable<double>)data).GetEnumerator();
       }

       /// <summary>
       /// Add supports collection initialiser syntax. Values fill the flat row-major array in order
       /// from initIndex, and there is no guard once the array is full.
       /// </summary>
       public void Add(double x)
       {
           data[initIndex] = x;
           initIndex++;
       }

       /// <summary>
       /// One row of three values in a collection initialiser.
       /// </summary>
       public void Add(double x, double y, double z)
       {
           Add(x);
           Add(y);
           Add(z);
       }

       public bool hasNaN()
       {
           bool hasNaN = false;
           foreach (var d in data)
           {
               // Infinities also count, so this reports any non-finite entry, not only NaN.
               hasNaN |= (double.IsNaN(d) || double.IsInfinity(d) || d < double.MinValue || d > double.MaxValue);
           }

           return hasNaN;
       }

       /// <summary>
       /// This appends a trailing 1 after the existing values. For a Yx1 column vector, that gives
       /// the homogeneous (Y+1)x1 vector.
       /// </summary>
       public EMatrix homogeneous()
       {
           var self = new EMatrix(Y + 1, X);
           foreach (var d in data)
               self.Add(d);
           
           self.Add(1);

           return self;
       }

       /// <summary>
       /// This divides the top Y-1 rows by the bottom-right element. A homogeneous column (2, 4, 2)
       /// becomes (1, 2).
       /// </summary>
       public EMatrix hnormalized()
       {
           return (block(Y-1, X))[0,0] / this[Y-1, X-1];
       }

       public static implicit operator EVector3D(EMatrix input)
       {
           // The flat data array is handed over directly, so the vector reads the first elements
           // in row-major order.
           return new EVector3D(input.data);
       }

       public static implicit operator EMatrix3D(EMatrix input)
       {
           // Only the top-left 3x3 block is used, so larger matrices are cut down silently.
           return new EMatrix3D(input.block(3, 3)[0, 0].GetData());
       }

    }
}
