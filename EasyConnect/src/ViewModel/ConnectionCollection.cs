using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Input;
using EvviVio.MVVM;

namespace EasyConnect.ViewModel
{
    /// <summary>
    /// The main window's list: each ADM followed by its drives. Its commands hand their key to CommandAction,
    /// which MainWindow handles; every change of the list runs CmdCollectionChanged.
    /// </summary>
    public class ConnectionCollection : ObservableCollection<ConnectionVM>
    {
        #region "Constructor..."
        public ConnectionCollection()
        {
            CmdCollectionChanged  = new CommandBase( p => Raise_Command( "CmdKey_CollectionChanged" ) );
            CmdAddConnectionADM   = new CommandBase( p => Raise_Command( "CmdKey_AddConnection_ADM" ) );
        }
        #endregion



        #region "Public Property..."
        public Func<string, ConnectionCollection, bool> CommandAction { get; set; }

        public ICommand CmdCollectionChanged { get; private set; }

        public ICommand CmdAddConnectionADM { get; private set; }
        #endregion



        #region "Public Method..."
        /// <summary>
        /// The first "Drive N" that no drive of the list is named.
        /// </summary>
        public string GetDriveSerialNumberName()
        {
            List<string> names = new List<string>();
            foreach ( ConnectionVM connVM in this )
            {
                if ( connVM.ConnType == ConnectionVM.ConnTypes.MapDrive )
                    names.Add( ( connVM as DriveVM ).DriveName );
            }

            int number = 1;
            while ( names.Contains( "Drive " + number ) )
                number++;
            return ( "Drive " + number );
        }

        /// <summary>
        /// The letters D: to Z: that neither Windows nor a drive of the list uses.
        /// </summary>
        public List<string> GetAvailableDrives()
        {
            List<string> used = new List<string>();
            foreach ( string drive in Environment.GetLogicalDrives() )
                used.Add( drive.Substring( 0, Math.Min( 2, drive.Length ) ).ToUpper() );
            foreach ( ConnectionVM connVM in this )
            {
                if ( connVM.ConnType == ConnectionVM.ConnTypes.MapDrive )
                    used.Add( char.ToUpper( ( connVM as DriveVM ).DriveLetter ) + ":" );
            }

            List<string> available = new List<string>();
            for ( char letter = 'D'; letter <= 'Z'; letter++ )
            {
                if ( used.Contains( letter + ":" ) == false )
                    available.Add( letter + ":" );
            }
            return ( available );
        }
        #endregion



        #region "Protected Method..."
        protected override void OnCollectionChanged( NotifyCollectionChangedEventArgs e )
        {
            base.OnCollectionChanged( e );
            CmdCollectionChanged.Execute( null );
        }
        #endregion



        #region "Private Method..."
        void Raise_Command( string cmdKey )
        {
            Func<string, ConnectionCollection, bool> action = CommandAction;
            if ( action != null )
                action( cmdKey, this );
        }
        #endregion
    }
}
