// Browser functions that the library calls through IJSRuntime.

// Clicks a temporary link to href; download names the saved file ('' keeps the server's name).
function clickDownloadLink(href, download) {
    const link = document.createElement('a');
    link.href = href;
    link.download = download;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
}

// Saves base64 bytes as a download named fileName.
window.saveAsFile = function (fileName, base64) {
    clickDownloadLink('data:application/octet-stream;base64,' + base64, fileName);
};

// Starts a download of url; a blank fileName keeps the server's name.
window.triggerFileDownload = function (fileName, url) {
    clickDownloadLink(url, fileName ?? '');
};

// Copies text to the clipboard and answers whether it worked.
window.copyClipboard = async function (text) {
    try {
        await navigator.clipboard.writeText(text);
        return true;
    } catch {
        return false;
    }
};
