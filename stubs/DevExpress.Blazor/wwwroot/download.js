// Stand-in for DevExpress Blazor, written from this project's calls: saves an exported file in the browser.
window.dxBlazorDownload = (fileName, content) => {
    const link = document.createElement("a");
    link.href = URL.createObjectURL(new Blob([content]));
    link.download = fileName;
    link.click();
};
