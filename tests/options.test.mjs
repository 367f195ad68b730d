// The Options tab, its stored page edited in place and its own h2's inline editor.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin } from './helpers/host.mjs';

let host, page, errors, close;
before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  await page.waitForSelector('#News h2.Minion');
  await page.click('a[href="#TabOptions"]');
  await page.waitForSelector('#TabOptions .AdminTabPage h2.Minion');
});
after(() => close?.());

test('the options-tab page loads into the tab, a heading is edited in place and saved', async () => {
  const p = page.locator('#TabOptions .AdminTabPage p').first();
  await p.hover();
  assert.equal(await page.locator('div.MiCursor').last().evaluate((c) => getComputedStyle(c).borderTopColor), 'rgba(150, 150, 150, 0.45)');
  const h2 = page.locator('#TabOptions .AdminTabPage h2');
  await h2.click();
  await page.keyboard.type(' and More');
  await page.click('div.NsbEditGlass', { position: { x: 5, y: 5 } });
  const file = join(host.dataDir, 'pages', 'options-tab.html');
  const want = /^<h2 class="Minion">Site Options and More<\/h2>\s*<p class="Minion">Welcome/;
  for (let i = 0; i < 50 && !want.test(readFileSync(file, 'utf8')); i++) await new Promise((r) => setTimeout(r, 100));
  assert.match(readFileSync(file, 'utf8'), want);
  assert.deepEqual(errors, []);
});

test("the tab's own h2 opens the inline editor over a glass; Return adds a line, the glass finishes", async () => {
  const h2 = page.locator('#TabOptions > h2');
  await h2.click();
  assert.equal(await page.locator('div.NsbEditGlass').count(), 1);
  assert.equal(await h2.getAttribute('contenteditable'), 'true');
  assert.equal(await h2.evaluate((e) => e.style.backgroundColor), 'rgba(113, 167, 99, 0.13)');
  await page.keyboard.press('End');
  await page.keyboard.press('Enter');
  await page.keyboard.type('Second line');
  assert.deepEqual([await h2.getAttribute('contenteditable'), await h2.innerHTML()], ['true', 'Zowie! What to put here aye?<br>Second line']);
  await page.click('div.NsbEditGlass', { position: { x: 5, y: 5 } });
  assert.deepEqual([await page.locator('div.NsbEditGlass').count(), await h2.getAttribute('contenteditable'),
    await h2.getAttribute('style'), await h2.innerHTML()], [0, null, null, 'Zowie! What to put here aye?<br>Second line']);
});
