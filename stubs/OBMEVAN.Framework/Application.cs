// Stand-in for the host application object (the host itself can't be had here): its connection
// string and its service container, as SqlDalPlug uses them.
using System;
using System.ComponentModel.Design;

namespace OBMEVAN.Framework
{
    public class Application : ServiceContainer
    {
        private string connectionString;

        public event EventHandler ConnectionStringChangedEvent;

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                ConnectionStringChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adding a service type that is already held replaces its instance.
        /// </summary>
        public override void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            RemoveService(serviceType, promote);
            base.AddService(serviceType, serviceInstance, promote);
        }
    }
}
