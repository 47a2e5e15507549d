/*
 * Collects named, typed values from an object by reflection and checks them against a reference
 * set. Public properties and parameterless public methods marked with TestItemAttributte are read
 * once into TestItemResult entries when the object is loaded. The reference list comes either from
 * a second object or from a file written earlier by SaveReferenceFile in XML or binary form.
 * ValidateResult looks up each result by name, requires the same type name, and accepts equal
 * values or values within the item's precision, describing every outcome in its out string.
 */
using Alvetro.Common.MGeometry.TestTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Alvetro.Utils.TestTools
{
    public class TestBase
    {
        /// <summary>
        /// Selects the serializer used for reference files; Binary is the default for both saving
        /// and loading.
        /// </summary>
        public enum ReferenceType
        {
            Binary = 0,
            Xml
        }

        /// <summary>
        /// Results taken from the object under test; each call to LoadObjectUnderTest replaces the
        /// whole list.
        /// </summary>
        protected List<TestItemResult> testItemList = new List<TestItemResult>();
        /// <summary>
        /// Expected results; they are replaced only by a successful load, so a failed
        /// LoadReferenceFile keeps the previous list.
        /// </summary>
        protected List<TestItemResult> testItemReferenceList = new List<TestItemResult>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="objectUnderTest">Instance of the object for test .</param>
        /// <exception cref="TestBaseException">
        /// Throws TestBaseException when no TestItemAttributtes specified in class of object under test.
        /// </exception>
        public TestBase(object objectUnderTest)
        {
            // Load the object under test.
            if (!LoadObjectUnderTest(objectUnderTest))
            {
                // Throw exception when no TestItemAttributes specified in class of object under test.
                throw new TestBaseException("No TestItemAttributtes specified in class of object under test.");
            }
        }

        /// <summary>
        /// Generate list of test items.
        /// </summary>
        /// <param name="objectUnderTest">Instance of the object for test .</param>
        /// <returns>List of test items</returns>
        protected List<TestItemResult> GenerateTestItemList(object objectUnderTest)
        {
            // Property items are added before method items.
            List<TestItemResult> testItem = new List<TestItemResult>();

            // Iterate all properties with TestItemAttributte attributes
            var list = objectUnderTest.GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(TestItemAttributte)));

            // GetProperties without binding flags yields only public properties, instance or
            // static.
            foreach (PropertyInfo info in list)
            {
                // Get the TestItemAttributte attributes.
                var cAttributes = info.GetCustomAttributes(typeof(TestItemAttributte), false);

                // Enter if there is one TestItemAttributte attributes.
                if (cAttributes.Length > 0)
                {
                    // Cast it as TestItemAttributte.
                    TestItemAttributte cAttribute = (TestItemAttributte)cAttributes[0];
                    if (cAttribute != null)
                    {
                        // Get item name.
                        string itemName = cAttribute.ItemName.Trim();

                        // Get item test precision.
                        double itemTestPrecision = cAttribute.Precision;

                        // Get item type.
                        Type itemType = info.PropertyType;

                        // Get item value.
                        var itemValue = info.GetValue(objectUnderTest, null);

                        // Add TestItemResult only if there is a valid name.
                        if (!string.IsNullOrEmpty(itemName))
                        {
                            // itemValue was read once above, so this entry keeps the value from
                            // load time; later changes to the object need another
                            // LoadObjectUnderTest to be seen.
                            TestItemResult result = new TestItemResult(itemName, itemType, itemValue, itemTestPrecision);
                            testItem.Add(result);
                        }
                    }
                }
            }

            // Iterate all methods with TestItemAttributte attributes
            var methodList = objectUnderTest.GetType().GetMethods().Where(prop => Attribute.IsDefined(prop, typeof(TestItemAttributte)));

            foreach (MethodInfo info in methodList)
            {
                // Only methods without parameters can be invoked here; marked methods that take
                // parameters are skipped silently.
                if (info.GetParameters().Length == 0)
                {
                    // Get the TestItemAttributte attributes.
                    var cAttributes = info.GetCustomAttributes(typeof(TestItemAttributte), false);

                    // Enter if there is one TestItemAttributte attributes.
                    if (cAttributes.Length > 0)
                    {
                        // Cast it as TestItemAttributte.
                        TestItemAttributte cAttribute = (TestItemAttributte)cAttributes[0];
                        if (cAttribute != null)
                        {
                            // Get item name.
                            string itemName = cAttribute.ItemName.Trim();

                            // Get item test precision.
                            double itemTestPrecision = cAttribute.Precision;

                            // Get item type.
                            Type itemType = info.ReturnType;

                            // Get item value.
                            var itemValue = info.Invoke(objectUnderTest, info.GetParameters());

                            // Add TestItemResult only if there is a valid name.
                            if (!string.IsNullOrEmpty(itemName))
                            {
                                // Each method runs once during loading. A void method gives the
                                // type System.Void and a null value, and an exception thrown by
                                // the method surfaces, wrapped in TargetInvocationException,
                                // through the constructor or the load call.
                                TestItemResult result = new TestItemResult(itemName, itemType, itemValue, itemTestPrecision);
                                testItem.Add(result);
                            }
                        }
                    }
                }
            }

            return testItem;
        }



        /// <summary>
        /// Loads the object under test and generates its test item list.
        /// </summary>
        /// <param name="obj">Instance of the object for test .</param>
        /// <returns>True if the object has valid test items.</returns>
        public bool LoadObjectUnderTest(object obj)
        {
            // Generate test test item list.
            this.testItemList = GenerateTestItemList(obj);

            // Return false if there is no valid test items.
            if (testItemList.Count <= 0)
            {
                // An object with no marked members, or with only blank names, leaves an empty list
                // and fails the load.
                return false;
            }

            // Calling this again refreshes the results from the object's current state and leaves
            // the reference list untouched.
            return true;
        }

        /// <summary>
        /// Creates a file of generated test item list.
        /// </summary>
        /// <param name="referenceFileName">Name of the file.</param>
        /// <param name="saveType">Save type. Binary or XML. Default to Binary</param>
        /// <returns>True if generated successfully.</returns>
        public virtual bool SaveReferenceFile(string referenceFileName, ReferenceType saveType = ReferenceType.Binary)
        {
            // Do not continue with save when generated test item list empty.
            if (testItemList.Count <= 0)
            {
                return false;
            }

            // Only the object-under-test list is saved, never the reference list; any exception
            // from opening or serializing becomes a false result.
            bool returnResult = true;
            try
            {
                // Only the branch matching saveType runs; a value outside the enum writes nothing
                // and still returns true.
                if (saveType == ReferenceType.Xml)
                {
                    WriteToXmlFile(referenceFileName, testItemList, false);
                }

                if (saveType == ReferenceType.Binary)
                {
                    WriteToBinaryFile(referenceFileName, testItemList, false);
                }
            }
            catch (Exception)
            {
                returnResult = false;
            }

            return returnResult;
        }

        /// <summary>
        /// Gets the test result list that have been evaluated.
        /// </summary>
        /// <returns>Test result list if test have been performed, else, null.</returns>
        public List<TestItemResult> GetTestResultList()
        {
            // Returns the live field rather than a copy, and it is never null because every load
            // assigns a list.
            return testItemList;
        }

        public List<TestItemResult> GetTestReferenceResultList()
        {
            // Live reference list; it stays empty until a reference file or object has been
            // loaded.
            return testItemReferenceList;
        }
        // Writes the given object instance to an XML file.
        // <remarks>Only Public properties and variables will be written to the file. These can be any type though, even other classes.</remarks>
        // <param name="filePath">The file path to write the object instance to.</param>
        // <param name="objectToWrite">The object instance to write to the XML file.</param>
        // <param name="append">If false the file will be overwritten if it already exists. If true the contents will be appended to the file.</param>
        protected static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            try
            {
                // The serializer is built before the file is opened, so a type that XmlSerializer
                // rejects throws before the target file is created or overwritten.
                var serializer = new XmlSerializer(typeof(T));
                writer = new StreamWriter(filePath, append);
                serializer.Serialize(writer, objectToWrite);
            }
            finally
            {
                // Closing in finally releases the file even when serialization throws.
                if (writer != null)
                    writer.Close();
            }
        }

        // Writes the given object instance to a binary file.
        // <param name="filePath">The file path to write the object instance to.</param>
        // <param name="objectToWrite">The object instance to write to the binary file.</param>
        // <param name="append">Not used; the file is always overwritten if it already exists.</param>
        protected static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            FileStream writer = null;
            try
            {
                writer = File.Create(filePath);
                var serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                serializer.Serialize(writer, objectToWrite);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        protected static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            TextReader reader = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                reader = new StreamReader(filePath);
                // The result is returned from inside try, and finally still closes the reader
                // afterwards; a missing file throws FileNotFoundException from the StreamReader
                // constructor.
                return (T)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        protected static T ReadFromBinaryFile<T>(string filePath) where T : new()
        {
            FileStream reader = null;
            try
            {
                reader = File.OpenRead(filePath);
                var serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The cast to T throws InvalidCastException when the file holds a different type;
                // LoadReferenceFile turns that into a false result.
                return (T)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }



        /// <summary>
        /// Validates a test item result against the matching reference item.
        /// </summary>
        /// <param name="testItemResult">Result that needs to be validated.</param>
        /// <returns>Return true if validate the result successfully.</returns>
        public bool ValidateResult(TestItemResult testItemResult, out string errString)
        {
            // Every return path overwrites this: with a not-found or type-mismatch message, a
            // [Failed] or [Success] line, or exception details.
            errString = string.Empty;

            // Matched by exact, case-sensitive name; when names are duplicated, the first
            // reference entry wins.
            TestItemResult testItemReferenceResult = FindReferenceTestItemResult(testItemResult.ItemName);

            // Comparison failed if reference item not found.
            if (testItemReferenceResult == null)
            {
                // Add info on error string.
                errString = "Reference item with item name: " + testItemResult.ItemName + " not found. "
                      + "Total number of reference items = " + this.testItemReferenceList.Count;


                return false;
            }

            // Comparison failed if type mismatch.
            if (string.Compare(testItemReferenceResult.ItemType.FullName, testItemResult.ItemType.FullName, StringComparison.Ordinal) != 0)
            {
                // Add info on error string.
                errString = "Type mismatch. "
                            + "Test item " + testItemResult.ItemName + " is of Type: " + testItemResult.ItemType.FullName + " "
                            + "Reference item " + testItemReferenceResult.ItemName + " is of Type: " + testItemReferenceResult.ItemType.FullName;

                return false;
            }

            // Types were matched by full name rather than by Type identity, so a type restored
            // from a reference file still counts as matching; that check also lets the casts below
            // unbox the reference value.
            var testValue = testItemResult.GetItemValue();
            // The precision of the item under test is used, and the reference item's own precision
            // is ignored.
            var itemTestPrecision = testItemResult.Precision;
            var referenceValue = testItemReferenceResult.GetItemValue();

            // Exact equality succeeds at once and skips every tolerance check; a null test value
            // throws on Equals and is reported by the catch block.
            try
            {
                // Direct comparison.
                if (!testValue.Equals(referenceValue))
                {
                    // Double comparison.
                    if (testValue is double)
                    {
                        // Example: 1.0004 against 1.0 with precision 0.001 differs by 0.0004 and
                        // passes; with precision 0, only exact equality passes.
                        double d1 = (double)testValue;
                        double d2 = (double)referenceValue;
                        if (Math.Abs(d1 - d2) <= itemTestPrecision)
                        {
                            errString = CreateSuccessString(testItemResult, testItemReferenceResult, itemTestPrecision);
                            return true;
                        }
                    }

                    // Float comparison
                    if (testValue is float)
                    {
                        float f1 = (float)testValue;
                        float f2 = (float)referenceValue;
                        // The float difference is widened to double before it is compared with the
                        // precision.
                        if (Math.Abs(f1 - f2) <= itemTestPrecision)
                        {
                            errString = CreateSuccessString(testItemResult, testItemReferenceResult, itemTestPrecision);
                            return true;
                        }
                    }

                    // Decimal comparison
                    if (testValue is decimal)
                    {
                        decimal d1p = (decimal)testValue;
                        decimal d2p = (decimal)referenceValue;
                        // Converting the precision to decimal throws OverflowException for NaN,
                        // infinity or values beyond decimal range, and the catch block turns that
                        // into a failure.
                        if (Math.Abs(d1p - d2p) <= (decimal)itemTestPrecision)
                        {
                            errString = CreateSuccessString(testItemResult, testItemReferenceResult, itemTestPrecision);
                            return true;
                        }
                    }

                    // ITestItemComparer comparison
                    if (testValue is ITestItemComparer)
                    {
                        // Types with their own tolerance rule implement ITestItemComparer, and the
                        // value under test decides equality.
                        ITestItemComparer tiuot = (ITestItemComparer)testValue;
                        ITestItemComparer tirt = (ITestItemComparer)referenceValue;
                        // Comparison 
                        if (tiuot.TestItemAreEqual(tirt, itemTestPrecision))
                        {
                            // Since comparison is successfull, add info on error string and return true.
                            errString = CreateSuccessString(testItemResult, testItemReferenceResult, itemTestPrecision);
                            return true;
                        }
                    }

                    // Reached when the values differ and no numeric or comparer rule accepted
                    // them, including when a tolerance check failed.
                    errString = CreateErrorString(testItemResult, testItemReferenceResult, itemTestPrecision);
                    return false;
                }
            }
            catch (Exception exception)
            {
                // Names both values and their runtime types, so a mismatch in value or boxing can
                // be read from the message; null values print as empty text.
                string exceptionString = "Test Item Equality:  " +
                                       testValue + " (" + (testValue == null ? "null" : testValue.GetType().ToString()) + ") " +
                                       referenceValue + " (" + (referenceValue == null ? "null" : referenceValue.GetType().ToString()) + ")";
                exceptionString += "\nStack Trace:" + exception.StackTrace;
                if (exception.InnerException != null)
                {
                    exceptionString += "\nInner Exception Stack Trace:" + exception.InnerException.StackTrace;
                }
                errString = exceptionString;
                return false;
            }

            // Add success string.
            errString = CreateSuccessString(testItemResult, testItemReferenceResult, itemTestPrecision);

            return true;
        }

        /// <summary>
        /// Precision prints in E4 format, so 0.001 shows as 1.0000E-003.
        /// </summary>
        private static string CreateErrorString(TestItemResult testItemResult, TestItemResult testItemReferenceResult, double itemTestPrecision)
        {
            var errorString =
                "[Failed] " +
                "Actual value = " + testItemResult.ItemValue +
                " Expected value = " + testItemReferenceResult.ItemValue;

            // Only add Precision details if greater than zero.
            if (itemTestPrecision > 0)
            {
                errorString = errorString +
                              " (Precision = " + itemTestPrecision.ToString("E4") + ")";
            }
            return errorString;
        }


        /// <summary>
        /// Same layout as CreateErrorString but with a [Success] prefix; exact matches use it too.
        /// </summary>
        private static string CreateSuccessString(TestItemResult testItemResult, TestItemResult testItemReferenceResult, double itemTestPrecision)
        {
            var errorString =
                "[Success] " +
                "Actual value = " + testItemResult.ItemValue +
                " Expected value = " + testItemReferenceResult.ItemValue;

            // Only add Precision details if greater than zero.
            if (itemTestPrecision > 0)
            {
                errorString = errorString +
                              " (Precision = " + itemTestPrecision.ToString("E4") + ")";
            }
            return errorString;
        }

        #region Private Methods

        /// <summary>
        /// Find and return a test item result from testItemReferenceList
        /// </summary>
        /// <param name="itemName">Name of item to retrieve.</param>
        /// <returns>Test item result.</returns>
        private TestItemResult FindReferenceTestItemResult(string itemName)
        {
            // Returns null when no name matches, which ValidateResult reports as a missing
            // reference item.
            return testItemReferenceList.Find(t => string.Compare(t.ItemName, itemName, StringComparison.Ordinal) == 0);
        }
        #endregion

        /// <summary>
        /// A missing file returns false before any read. A read or cast failure also returns false
        /// and keeps the previous reference list, because the field is assigned only after a
        /// successful read.
        /// </summary>
        public virtual bool LoadReferenceFile(string referenceFileName, ReferenceType loadType = ReferenceType.Binary)
        {
            if (!File.Exists(referenceFileName))
            {
                return false;
            }

            bool returnResult = true;
            try
            {
                if (loadType == ReferenceType.Xml)
                {
                    testItemReferenceList = ReadFromXmlFile<List<TestItemResult>>(referenceFileName);
                }

                if (loadType == ReferenceType.Binary)
                {
                    testItemReferenceList = ReadFromBinaryFile<List<TestItemResult>>(referenceFileName);
                }
            }
            catch (Exception)
            {
                returnResult = false;
            }

            return returnResult;
        }

        /// <summary>
        /// Always returns true, even when the reference object has no marked members;
        /// ValidateResult then reports every item as not found.
        /// </summary>
        public virtual bool LoadReferenceObject(object referenceObject)
        {
            // Generate test test item list.
            this.testItemReferenceList = GenerateTestItemList(referenceObject);

            return true;
        }




    }
}
