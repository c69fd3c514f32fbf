namespace PELBEVAN.TD
{
        // The update headers carry the 32-bit byte sum of the data (TdCommandData.Sum4).
        public partial class TdCommandExecuter
        {
                private static uint Sum4(byte[] data) => TdCommandData.Sum4(data);
        }

        public partial class LegacyUpdater
        {
                private static uint Sum4(byte[] data) => TdCommandData.Sum4(data);
        }

        public partial class AnotherLegacyUpdater
        {
                private static uint Sum4(byte[] data) => TdCommandData.Sum4(data);
        }
}
