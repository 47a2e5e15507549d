/*
 * Chooses which point-database indexer factory NaviModelBaseDB uses, from a numeric command
 * argument. The chosen number is remembered through Recent, and the active factory type is always
 * logged.
 */
using Alvetro.Utils;

using DBIndexerFactory = Alvetro.Common.DTM.Points.Indexation.IDBIndexerFactory;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Indexation;

namespace NaviModel
{
   class DbIndexing
   {
      public static void s_ondbindexer(ENMSelectable.logWindowParams parameters)
      {
         int indexerid;
         // A missing or non-numeric first argument leaves the current factory unchanged, so
         // indexerfactory must already be set for the log line.
         if (parameters.Length > 0 && int.TryParse(parameters[0], out indexerid))
         {
            Recent.setInt("dbindexer", indexerid);
            NaviModelBaseDB.indexerfactory = getIndexerFactory(indexerid);
         }
         GlobalSingleton.LogMessage("Current indexer is " + NaviModelBaseDB.indexerfactory.GetType().ToString());
      }

      /// <summary>
      /// Maps 1, 2 and 3 to their factories; any other number, including 0 or negatives, falls back
      /// to the V1 factory.
      /// </summary>
      public static DBIndexerFactory getIndexerFactory(int i)
      {
         if (i == 1)
            return new IndexerFactoryV1();
         if (i == 2)
            return new IndexerFactoryV2();
         if (i == 3)
            return new IndexerFactoryZOrderContinuity();
         return new IndexerFactoryV1();

      }
   }
}
