/*
 * Bindable view models for an IP speaker, its sound files and its output targets. Properties with
 * backing fields raise PropertyChanged under their own name through CallerMemberName;
 * auto-properties such as Guid, IpAddr, Id, SoundSourceKind and OutputTargetKind raise nothing, so
 * changing them after binding does not refresh the view. Collection fields start as empty
 * collections, so they are never null unless a caller assigns null.
 */
using AICameraCommon;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AICameraClient.Model
{
    public class IpSpeakerModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; set; }
        public string IpAddr { get; set; }
        public string MACAddr { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }

        private ObservableCollection<OutputTargetModel> m_outputTargets = new ObservableCollection<OutputTargetModel>();
        public ObservableCollection<OutputTargetModel> OutputTargets
        {
            get => m_outputTargets;
            set
            {
                // Replacing the whole collection raises PropertyChanged; adding or removing items
                // only raises the collection's own CollectionChanged. The setter does not compare
                // values, so assigning the same instance still notifies.
                m_outputTargets = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<SoundFileModel> m_sounds = new ObservableCollection<SoundFileModel>();
        public ObservableCollection<SoundFileModel> Sounds
        {
            get => m_sounds;
            set
            {
                m_sounds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the Sounds setter passes "Sounds".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SoundFileModel : INotifyPropertyChanged
    {
        private bool m_isChecked;
        private string m_name;
        public event PropertyChangedEventHandler PropertyChanged;

        public SoundSourceKind SoundSourceKind { get; set; }
        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                m_isChecked = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Tree node for speaker output: a single speaker or a group, with Children holding the targets
    /// inside a group.
    /// </summary>
    public class OutputTargetModel : INotifyPropertyChanged
    {
        private bool m_isChecked;
        private string m_name;
        private string m_ip;
        private ObservableCollection<OutputTargetModel> m_children = new ObservableCollection<OutputTargetModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public OutputTargetKind OutputTargetKind { get; set; }

        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                m_isChecked = value;
                OnPropertyChanged();
            }
        }

        public string Ip
        {
            get => m_ip;
            set
            {
                m_ip = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<OutputTargetModel> Children
        {
            get => m_children;
            set
            {
                m_children = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
