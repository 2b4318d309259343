// Stand-in for Mono.Android's Android.App and Android.OS: the activity that the host starts, and its saved state.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>What Android does to start the activity: it calls OnCreate with no saved state.</summary>
        public void Create(Android.OS.Bundle savedInstanceState = null) => OnCreate(savedInstanceState);
    }
}
