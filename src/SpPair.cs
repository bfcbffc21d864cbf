/*
 * Tracks one pairing of a server-side SP and a file-side SP and exposes its comparison result as
 * bindable properties. Each property setter raises PropertyChanged only when the value actually
 * differs. updateStatus reads fullName, type, text and modTime from the two SP objects and writes
 * Status, FullName and Type through those setters, so listeners are notified of each change.
 */
using System;

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace nsLocal
{
    class SpPair : INotifyPropertyChanged
    {
        /// <summary>
        /// Either side may be null, but updateStatus reads from the other side, so at least one
        /// must be set before calling it.
        /// </summary>
        public SP serverSp;
        public SP fileSp;

        /// <summary>
        /// Placeholder defaults, shown until updateStatus assigns real values.
        /// </summary>
        public String status = "STATUS";
        public String type = "TYPE";
        public String fullName = "SP_NAME";
        public String message = "";
        public int isValid = 0;
        public String Message
        {
            get { return message; }
            set
            {
                // Skipping equal values prevents redundant PropertyChanged events when the same
                // text is assigned again.
                if (value != message)
                {
                    message = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int IsValid
        {
            get { return isValid; }
            set
            {
                if (value != isValid)
                {
                    isValid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                if (value != status)
                {
                    status = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Type
        {
            get { return type; }
            set
            {
                if (value != type)
                {
                    type = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string FullName
        {
            get { return fullName; }
            set
            {
                if (value != fullName)
                {
                    fullName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, e.g. "Status" from the Status
        /// setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: a missing side, then a name
        /// mismatch, a type mismatch, equal text, and finally modification time.
        /// </summary>
        public void updateStatus()
        {
            if (serverSp == null)
            {
                Status = "File Only";
                FullName = fileSp.fullName;
                Type = fileSp.type;
                return;
            }

            if (fileSp == null)
            {
                Status = "Server Only";
                FullName = serverSp.fullName;
                Type = serverSp.type;

                return;
            }

            // Mismatches return before FullName and Type are assigned, so those keep their earlier
            // values.
            if (serverSp.fullName != fileSp.fullName)
            {
                Status = "Name Change!";
                return;
            }

            if (serverSp.type != fileSp.type)
            {
                Status = "Type Change!";
                return;
            }

            FullName = serverSp.fullName;
            Type = serverSp.type;
            // Equal text means "Not Changed" whatever the modification times are.
            if (serverSp.text == fileSp.text)
            {
                Status = "Not Changed";
                return;
            }

            // Only a strictly later server time gives "New on Server"; equal times fall through to
            // "New in File".
            if (serverSp.modTime > fileSp.modTime)
            {
                Status = "New on Server";
                return;
            }

            Status = "New in File";

        }
    }
}
