using System.IO.Ports;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Net.Sockets;
using Quabera;

namespace Quabera {
	///
	/// The namespace containing all the classes and definitions
	/// to work with Quabera Readers
	///
	class NamespaceDoc {
	}
}
