// File-gateway stand-in: the media service that the upload controls and the Excel import post to
// cannot be had here. It stores each uploaded file and serves it back by its key.
//   POST /api/media-service/file/upload   multipart field "files" (a "categoryId" field is accepted and not used):
//                                          answers [{ key, url, fileName }]
//   GET  /api/media-service/file/{key}     the stored bytes
// Its address comes from --urls; files go to "StoragePath" (default: a folder in the temp directory).
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
var app = builder.Build();
app.UseCors();

var storage = app.Configuration["StoragePath"] ?? Path.Combine(Path.GetTempPath(), "file-gateway");
Directory.CreateDirectory(storage);
var contentTypes = new FileExtensionContentTypeProvider();

app.MapPost("/api/media-service/file/upload", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var answer = new List<object>();
    foreach (var file in form.Files.GetFiles("files"))
    {
        var fileName = Path.GetFileName(file.FileName);
        var key = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        await using (var target = File.Create(Path.Combine(storage, key)))
        {
            await file.CopyToAsync(target);
        }

        await File.WriteAllTextAsync(Path.Combine(storage, key + ".name"), fileName);
        answer.Add(new { key, url = $"/api/media-service/file/{key}", fileName });
    }

    return Results.Ok(answer);
}).DisableAntiforgery();

app.MapGet("/api/media-service/file/{key}", (string key) =>
{
    var path = Path.Combine(storage, Path.GetFileName(key));
    if (!File.Exists(path))
    {
        return Results.NotFound();
    }

    var fileName = File.ReadAllText(path + ".name");
    return Results.File(path, contentTypes.TryGetContentType(fileName, out var type) ? type : "application/octet-stream", fileName);
});

app.Run();
