/*
 * A Task with pacing inputs and a tick-and-guid output, typed through its OutputData override.
 */
using System;
using System.CodeDom;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DummyTask : Task
    {
        public static string DefaultTypeName = "DummyTask";

        public DummyTaskStartData StartData = new DummyTaskStartData();

        private DummyTaskOutputData _outputData;

        public DummyTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Any value that is not DummyTaskOutputData is stored as null.
            set { _outputData = value as DummyTaskOutputData; }
        }
    }
}
