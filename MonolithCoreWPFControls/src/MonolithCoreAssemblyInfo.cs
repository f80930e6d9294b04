using System.Windows;

[assembly: System.Runtime.InteropServices.ComVisible(false)]
