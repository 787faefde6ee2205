// Browser functions that the library calls through IJSRuntime.

// Saves base64 bytes as a download named fileName.
window.saveAsFile = function (fileName, base64) {
    const link = document.createElement('a');
    link.download = fileName;
    link.href = 'data:application/octet-stream;base64,' + base64;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
};

// Starts a download of url; a blank fileName keeps the server's name.
window.triggerFileDownload = function (fileName, url) {
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName ?? '';
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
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
