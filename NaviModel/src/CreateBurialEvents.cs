/*
 * Two thin entry points run the shared span-event workflow in CreateSpanEvents: one for free
 * spans, one for covered stretches. Each parameterless handler first obtains a pipe and stops if
 * there is none. It then calls its overload, which passes a fixed caption, default collection
 * name, annotation and burial status.
 */
namespace NaviModel
{
    class CreateFreespanEvents
    {
        internal static readonly string task = "Identify pipe free span events";
        public static void onFindFreespans()
        {
            EPipeLine pipe = CreateSpanEvents.getPipeFromUser(task);
            if (pipe == null)
            {
                return;
            }

            onFindFreespans(pipe);
        }

        public static void onFindFreespans(EPipeLine pipe)
        {
            // Only runs whose status is Freespan become events here; the burial overload selects
            // Covered instead.
            CreateSpanEvents.execute(task, pipe, "Freespans", "Freespan", EPipeLine.BurialStatus.Freespan);
        }
    }
    class CreateBurialEvents
    {
        internal static readonly string task = "Identify pipe burial events";

        public static void onFindBurials()
        {
            EPipeLine pipe = CreateSpanEvents.getPipeFromUser(task);
            if (pipe == null)
            {
                return;
            }

            onFindBurials(pipe);
        }

        public static void onFindBurials(EPipeLine pipe)
        {
            CreateSpanEvents.execute(task, pipe, "Burials", "Burial", EPipeLine.BurialStatus.Covered);
        }
    }
}
