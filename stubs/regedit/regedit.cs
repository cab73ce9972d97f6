// Stand-in for Windows' regedit.exe: "regedit /s file.reg" imports a .reg file (REGEDIT4 or
// version 5.00) into the registry that Mono keeps. Keys, string values and dword values.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Regedit
{
    static int Main(string[] args)
    {
        string archivo = null;
        foreach (var a in args)
            if (!Regex.IsMatch(a, "^/[a-zA-Z]$")) archivo = a.Trim('"');
        if (archivo == null || !File.Exists(archivo))
        {
            Console.Error.WriteLine("regedit: no .reg file to import");
            return 1;
        }
        RegistryKey clave = null;
        foreach (var bruta in File.ReadAllLines(archivo))
        {
            var linea = bruta.Trim();
            if (linea.StartsWith("[") && linea.EndsWith("]"))
            {
                if (clave != null) clave.Close();
                clave = Abre(linea.Substring(1, linea.Length - 2));
                continue;
            }
            var m = Regex.Match(linea, "^(@|\"((?:[^\"\\\\]|\\\\.)*)\")=(.*)$");
            if (clave == null || !m.Success) continue;
            var nombre = m.Groups[1].Value == "@" ? "" : Texto(m.Groups[2].Value);
            var dato = m.Groups[3].Value;
            if (dato.StartsWith("dword:"))
                clave.SetValue(nombre, Convert.ToInt32(dato.Substring(6), 16), RegistryValueKind.DWord);
            else if (dato.StartsWith("\"") && dato.EndsWith("\""))
                clave.SetValue(nombre, Texto(dato.Substring(1, dato.Length - 2)), RegistryValueKind.String);
        }
        if (clave != null) clave.Close();
        return 0;
    }

    static string Texto(string escapado)
    {
        return escapado.Replace("\\\"", "\"").Replace("\\\\", "\\");
    }

    static RegistryKey Abre(string ruta)
    {
        var i = ruta.IndexOf('\\');
        var raiz = i < 0 ? ruta : ruta.Substring(0, i);
        var resto = i < 0 ? "" : ruta.Substring(i + 1);
        RegistryKey baseKey;
        switch (raiz)
        {
            case "HKEY_CURRENT_USER": baseKey = Registry.CurrentUser; break;
            case "HKEY_LOCAL_MACHINE": baseKey = Registry.LocalMachine; break;
            case "HKEY_CLASSES_ROOT": baseKey = Registry.ClassesRoot; break;
            case "HKEY_USERS": baseKey = Registry.Users; break;
            default: throw new ArgumentException("regedit: unknown hive " + raiz);
        }
        return resto == "" ? baseKey : baseKey.CreateSubKey(resto);
    }
}
