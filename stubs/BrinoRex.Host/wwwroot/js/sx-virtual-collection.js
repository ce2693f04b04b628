// Stand-in for the host's virtual collection script: reports the element's content width in rem
// once it is drawn, and again once it has settled after each change.
export function observeWidth(element, component, settleDelayMs) {
    let timer;
    let first = true;
    const report = width => component.invokeMethodAsync("SetWidth", width / parseFloat(getComputedStyle(document.documentElement).fontSize));
    const observer = new ResizeObserver(entries => {
        const width = entries[0].contentRect.width;
        clearTimeout(timer);
        if (first) {
            first = false;
            report(width);
        } else {
            timer = setTimeout(() => report(width), settleDelayMs);
        }
    });
    observer.observe(element);
    return { disconnect: () => { clearTimeout(timer); observer.disconnect(); } };
}
