// Namespaces that callers import although nothing in them is used yet.
namespace GarneRa.fsm {
}

namespace GarneRa.graphics {
}

namespace GarneRa.extensions {
}
