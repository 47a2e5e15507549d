/*
 * Describes a timed database block with an ID, name, time span and beam bounding box. A block can
 * refresh itself from a record and holds its linked sound-velocity profiles as untyped objects.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public interface ISVPBlock
    {
        int ID { get; }
        string Name { get; }

        DateTime StartTime { get; }
        DateTime EndTime { get; }
        DateTime CenterTime { get; }

        TimeSpan Duration { get; }

        bool TryUpdate(object dbRecord, object dbRecordInfo);

        EBoundingBox BeamsInProfileBoundingBox { get; }

        void UpdateLinkedSVProfiles(List<object> svProfilesUsedBySurveyBlockList);

        List<object> GetLinkedProfiles();
    }
}
