/*
 * Top-level driver that produces the whole generated output tree. It clears the output folder,
 * then generates each storage template into its own subfolder and namespace. It then builds a
 * wrapper over the non-shared storages and finally the user, user-diff and user-proxy classes. All
 * three user classes share one folder and one namespace.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ElsaZo
{
    public class ContentGenerator
    {
    private readonly IEnumerable<JObject> _templates;
    private readonly JObject _templateUser;
    private readonly string _absolutePath;
    private readonly string _space;
    private readonly string _className;
    private readonly string _userClassName;
    private readonly string _userDiffClassName;
    private readonly string _userProxyClassName;

    public ContentGenerator(IEnumerable<JObject> templates, JObject templateUser, string path, string space, string className
        , string userClassName, string userDiffClassName, string userProxyClassName)
    {
        _templates = templates;
        _templateUser = templateUser;
        _absolutePath = path;
        _space = space;
        _className = className;
        _userClassName = userClassName;
        _userDiffClassName = userDiffClassName;
        _userProxyClassName = userProxyClassName;
    }

    public void Generate()
    {
        // Deletes recursively, so anything under the output path that is not regenerated is lost.
        _DeleteOutputFolder(_absolutePath);
        _TryGenerateStorage();
        _TryGenerateUser(_templateUser, _absolutePath, _space);
    }

    private void _TryGenerateStorage()
    {
        var nonShared = _TryGenerateStorages(_templates, _absolutePath, _space);
        // Only storages not marked shared are handed to the wrapper.
        _TryGenerateWrapper(nonShared);
    }

    private void _TryGenerateWrapper(List<string> nonShared)
    {
        var wrapper = new WrapperGenerator(nonShared);
        wrapper.Generate(_absolutePath, _space, _className);
    }

    private void _TryGenerateUser(JObject user, string path, string space)
    {
        // Example: space "Game" and user class "User" give namespace "Game.UserStorage" and folder
        // "<path>/User".
        var package = ContentTools.StorageNameToNameSpace(space, _userClassName);
        var userPath = ContentTools.StorageNameToPath(path, _userClassName);

        if (!Directory.Exists(userPath))
        {
            // CreateDirectory also creates missing parents, which matters because the whole output
            // path was just deleted.
            Directory.CreateDirectory(userPath);
        }

        var userGenerator = new UserGenerator(user, _userClassName, userPath, package, space);
        var userDiffGenerator = new UserDiffGenerator(user, _userDiffClassName, userPath, package, space);
        // The proxy receives the names of both other user classes.
        var userProxyGenerator = new UserProxyGenerator(user, _userProxyClassName, _userClassName, _userDiffClassName, userPath, package, space);

        userGenerator.Generate();
        userDiffGenerator.Generate();
        userProxyGenerator.Generate();
    }

    private void _DeleteOutputFolder(string folder)
    {
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private List<string> _TryGenerateStorages(IEnumerable<JObject> templates, string path, string space)
    {
        var nonShared = new List<string>();

        foreach (var template in templates)
        {
            // A template without "name" gets an empty storage name, giving namespace
            // "<space>.Storage" and folder "<path>/".
            var storageName = template.GetValue(StorageGenerator.NameKey)?.Value<string>() ?? string.Empty;
            var package = ContentTools.StorageNameToNameSpace(space, storageName);
            var storagePath = ContentTools.StorageNameToPath(path, storageName);

            if (!Directory.Exists(storagePath))
            {
                Directory.CreateDirectory(storagePath);
            }

            var generator = new StorageGenerator(template, storageName, storagePath, package, space);
            generator.Generate();

            // Read after Generate; shared storages stay out of the wrapper list.
            if (!generator.IsShared)
            {
                nonShared.Add(storageName);
            }
        }

        return nonShared;
    }

    }
}
