/*
 * Console front end that runs each typed line through one Scene until input ends or "quit".
 */
using System;

var scene = new Scene(47100, 47101);
string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    Console.Write(scene.Run(line));
}
