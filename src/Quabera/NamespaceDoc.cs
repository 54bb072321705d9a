namespace Quabera {
	///
	/// The namespace containing all the classes and definitions
	/// to work with Quabera Readers
	///
	class NamespaceDoc {
	}
}
