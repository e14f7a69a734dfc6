/*
 * Checks a few public calls on their own, without a terrain: the dirty flag of DetailSize,
 * RandomHash's repeatability, RenderThreadSyncer's PulseAll, and SetDirty on
 * InstanceIndirectRenderer.
 */
using System.Threading;
using BrisaFen.Rendering;
using BrisaFen.Rendering.Nature;
using UnityEngine;
using Xunit;

namespace Grass_Renderer_GPU.Tests
{
    public class PublicCallTests
    {
        [Fact]
        public void ChangingADetailPropertyMarksItDirtyAndSettingTheValueItHasDoesNot()
        {
            var size = new DetailSize();
            // Setting the same value that MinScale already holds must leave IsDirty false.
            size.MinScale = Vector3.zero;
            Assert.False(size.IsDirty);

            size.MinScale = new Vector3(1, 2, 1);
            Assert.True(size.IsDirty);
        }

        [Fact]
        public void RandomHashGivesTheSameValueForTheSameSeed()
        {
            Assert.Equal(new RandomHash(4242).Value, new RandomHash(4242).Value);
            // A negative seed is checked too and must also give a repeatable value.
            Assert.Equal(new RandomHash(-4242).Value, new RandomHash(-4242).Value);
        }

        [Fact]
        public void PulseAllWakesAThreadWaitingOnTheSyncersLock()
        {
            var syncer = new RenderThreadSyncer();
            var waiting = new ManualResetEventSlim();
            var woken = false;
            // The waiter holds the syncer's lock, signals, then waits up to 10 seconds;
            // Monitor.Wait returns true only if it was pulsed.
            var waiter = new Thread(() =>
            {
                lock (syncer.Lock)
                {
                    waiting.Set();
                    woken = Monitor.Wait(syncer.Lock, 10000);
                }
            });
            waiter.Start();
            // The main thread pulses only after the waiter holds the lock, so the pulse cannot
            // come before the waiter has started.
            waiting.Wait();

            syncer.PulseAll();
            waiter.Join();
            Assert.True(woken);
        }

        [Fact]
        public void SetDirtyOnAnIndirectRenderer()
        {
            // SetDirty is called on a renderer that was never given buffers, and must not throw.
            Assert.Null(Record.Exception(() => new InstanceIndirectRenderer().SetDirty()));
        }
    }
}
