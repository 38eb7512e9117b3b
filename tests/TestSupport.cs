using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh engine, a fresh data folder and the example's scenes for each test.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Host Host;
        protected readonly string Data;

        protected EngineTest()
        {
            Engine.Reset();
            Data = Path.Combine(Path.GetTempPath(), "torrador-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Data);
            Application.persistentDataPath = Data;
            Scenes.Register();
            Host = new Host(Output);
        }

        protected void Run(params string[] commands)
        {
            foreach (var command in commands) Host.Execute(command);
        }

        protected static T Find<T>(string name) where T : Component => Host.Find(name).GetComponent<T>();

        public void Dispose()
        {
            Assert.Empty(Engine.Errors);
            Engine.Reset();
            Directory.Delete(Data, true);
        }
    }
}
