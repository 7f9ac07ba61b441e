/*
 * Exposes a property element as a push button: a push raises the change request and, unless it is
 * cancelled, the changed notification. No value is stored, reset or refreshed.
 */
using System;

namespace ImageSource
{
    class CustomPushProperty : ICPropertyInterface, ButtonInterface
    {
        private ICImageSource _source; 


        public CustomPushProperty(ICPropertyElement element)
            : base(element, PropertyInterfaceID.Button)
        {
            Guid = ICPropertyFactory.InterfaceGuid(ID);
            _source = (element.Property as ICProperty).Source as ICImageSource;
            Update();
        }

        public override bool Available
        {
            get { return true; }
        }
        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Reset()
        {
        }

        public override void Update()
        {

        }

        /// <summary>
        /// If the change request is cancelled, the push ends before OnPropertyChanged is raised, so
        /// listeners see no change.
        /// </summary>
        void ButtonInterface.Push()
        {
            if (OnPropertyChange().Cancel)
                return;

            OnPropertyChanged();
        }
    }
}
