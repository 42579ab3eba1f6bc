// Namespaces that scripts import and that hold nothing they use.
namespace StartScene { }
namespace psnet { }
