// Puts the dragged item's path and name into the drag data, for items marked
// data-media-library-drag-source inside the element the selector names.
const attached = new Map();

export function attachMediaLibraryDragSource(selector) {
    const root = document.querySelector(selector);
    if (!root || attached.has(selector)) {
        return;
    }

    const onDragStart = event => {
        const item = event.target instanceof Element ? event.target.closest("[data-media-library-drag-source]") : null;
        if (!item || !root.contains(item) || !event.dataTransfer) {
            return;
        }

        const path = item.getAttribute("data-media-library-relative-path") ?? "";
        const name = item.getAttribute("aria-label") ?? "";
        event.dataTransfer.effectAllowed = "copy";
        event.dataTransfer.setData("text/plain", path);
        event.dataTransfer.setData("application/x-media-library-item", JSON.stringify({
            id: item.getAttribute("data-media-library-item-id"),
            sourceId: item.getAttribute("data-media-library-source-id"),
            path,
            name,
        }));
    };

    root.addEventListener("dragstart", onDragStart);
    attached.set(selector, { root, onDragStart });
}

export function detachMediaLibraryDragSource(selector) {
    const entry = attached.get(selector);
    if (!entry) {
        return;
    }

    entry.root.removeEventListener("dragstart", entry.onDragStart);
    attached.delete(selector);
}
