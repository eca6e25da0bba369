using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.PAC
{
    public class PacTransactionTests
    {
        /// <summary>
        /// Archives changed at the same time from several threads (connections of the desktop
        /// client, jobs of the import robot): each change runs in a transaction of its own archive.
        /// </summary>
        [Fact]
        public void TransactionsOnArchivesOfSeveralThreadsKeepApart()
        {
            IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

            Task[] work = Enumerable.Range(0, 4).Select(n => Task.Run(() =>
            {
                PACFile pac = PACFile.NewPac(progress, "", true);
                for (int i = 0; i < 20000; i++)
                {
                    using (new PACTransaction(pac))
                    using (new PACTransaction(pac))
                    {
                    }
                }
            })).ToArray();

            Assert.True(Task.WaitAll(work, 60000));
        }
    }
}
